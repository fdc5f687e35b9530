/*
 * Exception reporting a note whose client sync state cannot be combined with its presence or
 * absence on the server. The constructors that take a key build the message from the key, state
 * and presence flag, and prepend any caller text. They then store the same three values so that
 * handlers can read them back through the properties. The parameterless constructor stores
 * nothing, so Key stays Guid.Empty and IsPresentOnServer stays false.
 */
using System;
using OpenNETCF;

namespace Alnotia.SyncNotes.Shared
{
	/// <summary>
	/// Summary description for IllegalSyncStatePairException.
	/// </summary>
	public class IllegalSyncStatePairException : ApplicationException 
	{
		private Guid key;
		private SyncStates clientState;
		private bool presentOnServer;

		public IllegalSyncStatePairException() : base("Client and server states are not compatible") {}
		
		/// <summary>
		/// The message is built in a static helper because base constructor arguments are evaluated
		/// before any instance field can be set.
		/// </summary>
		public IllegalSyncStatePairException(Guid key, SyncStates clientState, bool presentOnServer) : 
			base(PrepareMessage(key, clientState, presentOnServer)) 
		{
			InitStates(key, clientState, presentOnServer);
		}

		public IllegalSyncStatePairException(Guid key, SyncStates clientState, bool presentOnServer, String message) : 
			base(GetCustomMessage(key, clientState, presentOnServer, message))
		{
			InitStates(key, clientState, presentOnServer);
		}
		public IllegalSyncStatePairException(Guid key, SyncStates clientState, bool presentOnServer, String message, System.Exception innerException) : 
			base(GetCustomMessage(key, clientState, presentOnServer, message), innerException)
		{
			InitStates(key, clientState, presentOnServer);
		}

		private void InitStates(Guid key, SyncStates clientState, bool presentOnServer)
		{
			this.key = key;
			this.clientState = clientState;
			this.presentOnServer = presentOnServer;
		}

		/// <summary>
		/// The state is written both by name and as its integer value, for example "has state:
		/// Name(3)", followed by "is present" or "is not present" depending on the flag.
		/// </summary>
		private static String PrepareMessage(Guid key, SyncStates clientState, bool presentOnServer) 
		{
			return "The object: " + key + " has state: " + clientState + "(" + ((int)clientState).ToString("") + ")" 
				+ "  and is " + (presentOnServer ? "" : "not ") + "present on the server." 
				+ EnvironmentEx.NewLine + "This combination of states is not allowed.";
		}

		/// <summary>
		/// The caller's text comes first, then a line break, then the standard description, so no
		/// detail is lost when a custom message is given.
		/// </summary>
		private static String GetCustomMessage(Guid key, SyncStates clientState, bool presentOnServer, String message) 
		{
			return message + EnvironmentEx.NewLine + PrepareMessage(key, clientState, presentOnServer);
		}

		public bool IsPresentOnServer 
		{
			get { return this.presentOnServer; }
		}

		public Guid Key 
		{
			get { return this.key; }
		}

		public SyncStates ClientState 
		{
			get { return this.clientState; }
		}
	}
}
