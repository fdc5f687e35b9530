/*
 * Exception for a client request the server did not understand; the parameterless constructor
 * gives a fixed message, and the others pass a custom message and optional cause through.
 */
using System;

namespace Alnotia.SyncNotes.Shared
{
	/// <summary>
	/// Summary description for InvalidRequestException.
	/// </summary>
	public class InvalidRequestException : ApplicationException 
	{
		public InvalidRequestException() : base ("The request sent by the client was not understood by the server") {}

		public InvalidRequestException(string message) : base (message) {}

		public InvalidRequestException (String message, System.Exception cause) : base (message, cause) {}
	}
}
