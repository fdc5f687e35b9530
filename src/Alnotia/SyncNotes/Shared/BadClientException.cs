/*
 * Exception for a client that must be upgraded; the parameterless constructor supplies a fixed
 * upgrade message, and the others pass a caller's message and optional cause through.
 */
using System;

namespace Alnotia.SyncNotes.Shared
{
	/// <summary>
	/// Summary description for BadClientException.
	/// </summary>
	public class BadClientException : ApplicationException 
	{

		public BadClientException() : base ("Your client is obsolete and requires to be upgraded") {}

		public BadClientException(string message) : base (message) {}

		public BadClientException (String message, System.Exception cause) : base (message, cause) {}
	}
}
