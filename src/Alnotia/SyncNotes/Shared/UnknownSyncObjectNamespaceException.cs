using System;

namespace Alnotia.SyncNotes.Shared
{
	/// <summary>
	/// Thrown when the SyncNotes service is not able to recognise the
	/// format of the object been synced.
	/// </summary>
	public class UnknownSyncObjectNamespaceException : ApplicationException
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used, so ErrantNamespace can return
		/// null.
		/// </summary>
		private string xmlNamespace;

		public UnknownSyncObjectNamespaceException() : base("The server cannot identify the data been synced")
		{
		}

		/// <summary>
		/// The namespace is kept as given and also built into the message text.
		/// </summary>
		public UnknownSyncObjectNamespaceException(string xmlNamespace, Exception cause) : base(PrepareMessage(xmlNamespace), cause) 
		{
			this.xmlNamespace = xmlNamespace;
		}

		/// <summary>
		/// Namespace not identified by the server 
		/// </summary>
		public string ErrantNamespace 
		{
			get 
			{
				return xmlNamespace;
			}
		}
		
		private static string PrepareMessage(string ns) 
		{
			return "The namespace " + ns + " is unknown. Please check the configuration";
		}
	}
}
