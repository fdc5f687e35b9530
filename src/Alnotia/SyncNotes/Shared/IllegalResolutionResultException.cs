/*
 * Exception for a result that a resolution synchronization does not permit; the parameterless
 * constructor uses STANDARD_ERROR_MESSAGE, and the other two pass a caller's message and optional
 * cause through.
 */
using System;

namespace Alnotia.SyncNotes.Shared
{
	/// <summary>
	/// Summary description for IllegalResolutionResultException.
	/// </summary>
	public class IllegalResolutionResultException : ApplicationException 
	{

		/// <summary>
		/// Public so that callers can reuse the same wording.
		/// </summary>
		public const String STANDARD_ERROR_MESSAGE = "The result specified is not permitted for resolution synchronizations";

		public IllegalResolutionResultException() : base (IllegalResolutionResultException.STANDARD_ERROR_MESSAGE) {}

		public IllegalResolutionResultException(string message) : base (message) {}

		public IllegalResolutionResultException (String message, System.Exception cause) : base (message, cause) {}
	}
}
