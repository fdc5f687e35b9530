using System;
using System.Text.RegularExpressions;

namespace Alnotia.SyncNotesPPC.Net.Sync
{
	/// <summary>
	/// Converts a .NET DateTime to and from an xml string representation in the format2004-02-12T17:19:08.000+00:00
	/// </summary>
	internal class DTConverter
	{
		/// <summary>
		/// The fraction and the offset must be present for a match, but only the fields down to
		/// whole seconds are read back.
		/// </summary>
		private static readonly Regex dateFormat = new Regex(@"^(?<year>\d{4})-(?<month>\d{2})-(?<day>\d{2})T(?<hour>\d{2}):(?<minute>\d{2}):(?<second>\d{2})\.(?<micros>\d+)[+\-](?<tz>.+)$");
		/// <summary>
		/// Returns an xml encoded version of the date time specified
		/// </summary>
		/// <param name="d">the date</param>
		/// <returns>the xml string</returns>
		internal static string ToString(DateTime d) 
		{
			// The fraction and offset are fixed text and d is formatted as given, so 12 Feb 2004
			// 17:19:08 becomes "2004-02-12T17:19:08.000+00:00".
			return d.ToString("yyyy-MM-ddTHH:mm:ss")+".000+00:00";
		}

		/// <summary>
		/// Decodes the xml string passed in into a <see cref="DateTime"/> value
		/// </summary>
		/// <param name="s">the xml encoded date</param>
		/// <returns>the converted <see cref="DateTime"/></returns>
		internal static DateTime ToDateTime(string s) 
		{
			Match m = dateFormat.Match(s);
			if (!m.Success) 
			{
				// Any text that does not match the pattern, including a missing fraction or
				// offset, ends up here.
				throw new FormatException("The date returned by the server is not valid");
			}
			return new DateTime(
				int.Parse(m.Groups["year"].Value),
				int.Parse(m.Groups["month"].Value),
				int.Parse(m.Groups["day"].Value),
				int.Parse(m.Groups["hour"].Value),
				int.Parse(m.Groups["minute"].Value),
				int.Parse(m.Groups["second"].Value)
			);

		}
	}
}
