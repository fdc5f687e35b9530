/*
 * Exception for data the server could not save; the parameterless constructor gives a fixed
 * message, and the others take a custom message and an inner exception.
 */
using System;

namespace Alnotia.SyncNotes.Shared
{
	/// <summary>
	/// Summary description for PersistanceException.
	/// </summary>
	public class PersistanceException : ApplicationException 
	{
		public PersistanceException() : base ("The server could not save your data") {}

		public PersistanceException(string message) : base (message) {}

		public PersistanceException (String message, System.Exception inner) : base (message, inner) {}
	}
}
