/*
 * Defines a fixed palette of twelve shared colours, a dark and a light shade for each of six hues,
 * held in static read-only fields.
 */
using System.Drawing;

namespace Alnotia.SyncNotesPPC.Net
{
	public class ColourConstants
	{
		/// <summary>
		/// FromArgb with three arguments takes red, green and blue from 0 to 255 and sets alpha to
		/// 255, so each colour here is fully opaque.
		/// </summary>
		public readonly static Color DarkYellow  = Color.FromArgb(255, 255, 0);
		public readonly static Color LightYellow = Color.FromArgb(255, 255, 192);
		public readonly static Color DarkBlue    = Color.FromArgb(78, 200, 247);
		public readonly static Color LightBlue   = Color.FromArgb(208, 240, 255);
		public readonly static Color DarkGreen   = Color.FromArgb(133, 212, 135);
		public readonly static Color LightGreen  = Color.FromArgb(207, 240, 206);
		public readonly static Color DarkRed    = Color.FromArgb(255, 123, 138);
		public readonly static Color LightRed    = Color.FromArgb(255, 209, 216);
		public readonly static Color DarkGrey    = Color.FromArgb(190, 190, 190);
		public readonly static Color LightGrey   = Color.FromArgb(230, 230, 230);
		public readonly static Color DarkLavender= Color.FromArgb(211, 211, 255);
		public readonly static Color LightLavender= Color.FromArgb(223, 223, 255);
	}
}
