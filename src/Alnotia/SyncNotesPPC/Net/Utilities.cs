/*
 * Supplies grid cells that colour each note row from its NoteColour value, plus two small helpers.
 * NoteTextCell and NoteTitleCell override the TextCell colour getters and read NoteColour from the
 * current row. Preset colours map to a fixed shade: light for the body, dark for the title. Custom
 * colours come from packed ARGB integers in MainForm.DatasetManager.Options. Both cells keep the
 * base colour when the row has no NoteColour. WaitCursor shows the wait cursor for the span of a
 * using block, and Utils only exposes a static GUID factory.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Alnotia.SyncNotes.Shared;

namespace Alnotia.SyncNotesPPC.Net
{
    /// <summary>
    /// Summary description for NoteTextCell.
    /// </summary>
    public class NoteTextCell : Resco.Controls.TextCell
    {
        /// <summary>
        /// Each tab in drawn text is expanded to this string, so "a\tb" is drawn as "a", eight
        /// spaces, then "b".
        /// </summary>
        private String TAB_REPLACEMENT = "        "; //8 spaces

        /// <summary>
        /// Hands an existing TextCell to the base constructor; the only state this class adds is
        /// the tab replacement string.
        /// </summary>
        public NoteTextCell(Resco.Controls.TextCell c)
            : base(c)
        {
        }

        /// <summary>
        /// Text colour changes only for Custom notes; every preset colour keeps the base foreground
        /// configured on the cell.
        /// </summary>
        public override System.Drawing.Color ForeColor
        {
            get
            {
                // A row without a NoteColour value keeps the cell's own colours instead of
                // reaching the enum cast below.
                if (base.CurrentRow["NoteColour"] == null)
                {
                    return base.ForeColor;
                }

                // The stored value is unboxed as an int and then cast, and any int casts,
                // including one outside the enum's six members.
                NoteColour noteColour = (NoteColour)(int)base.CurrentRow["NoteColour"];

                if (noteColour == NoteColour.Custom)
                {
                    int customColour;

                    try
                    {
                        // Any failure converting the CustomNoteTextColour option falls back to the
                        // base foreground, so painting does not throw.
                        customColour = Convert.ToInt32(MainForm.DatasetManager.Options["CustomNoteTextColour"]);
                    }
                    catch
                    {
                        return base.ForeColor;
                    }

                    // The option holds a packed 32-bit ARGB value; for example -16777216
                    // (0xFF000000) yields opaque black.
                    return Color.FromArgb(customColour);
                }

                return base.ForeColor;
            }
        }

        /// <summary>
        /// Background maps each preset to a light shade, which pairs with the dark shade
        /// NoteTitleCell returns for the same preset.
        /// </summary>
        public override System.Drawing.Color BackColor
        {
            get
            {
                if (base.CurrentRow["NoteColour"] == null)
                {
                    return base.BackColor;
                }

                NoteColour noteColour = (NoteColour)(int)base.CurrentRow["NoteColour"];

                switch (noteColour)
                {
                    case NoteColour.Yellow:
                        {
                            return ColourConstants.LightYellow;
                        }
                    case NoteColour.Blue:
                        {
                            return ColourConstants.LightBlue;
                        }
                    case NoteColour.Green:
                        {
                            return ColourConstants.LightGreen;
                        }
                    case NoteColour.Red:
                        {
                            return ColourConstants.LightRed;
                        }
                    case NoteColour.Grey:
                        {
                            return ColourConstants.LightGrey;
                        }
                    // Custom reads CustomNoteColour, and if the value cannot be converted it uses
                    // light lavender rather than the base colour.
                    case NoteColour.Custom:
                        {
                            int customColour;

                            try
                            {
                                customColour = Convert.ToInt32(MainForm.DatasetManager.Options["CustomNoteColour"]);
                            }
                            catch
                            {
                                return ColourConstants.LightLavender;
                            }

                            return Color.FromArgb(customColour);
                        }
                    default:
                        {
                            // Reached only for integers matching no enum member, so an unknown
                            // stored colour shows as gold.
                            return Color.Gold;
                        }
                }
            }
        }    

        /// <summary>
        /// Tabs are replaced only for drawing, so the data held by the grid keeps its tabs.
        /// </summary>
        protected override void DrawContent(Graphics gr, Rectangle drawbounds, object data)
        {
            string dataWithTabsReplaced = ReplaceTabsWithSpaces(data);
            base.DrawContent(gr, drawbounds, dataWithTabsReplaced);
        }

        private String ReplaceTabsWithSpaces(object data)
        {
            // Assumes the cell's data is a string; a null is handed to the base unchanged.
            string dataText = (string)data;
            if (dataText != null)
            {
                dataText = dataText.Replace("\t", TAB_REPLACEMENT);
            }
            return dataText;
        }
    }

    /// <summary>
    /// Summary description for NoteTitleCell.
    /// </summary>
    public class NoteTitleCell : Resco.Controls.TextCell
    {
        /// <summary>
        /// Title-bar counterpart of NoteTextCell: same row lookup, but with dark preset shades and
        /// title-specific Custom option keys.
        /// </summary>
        public NoteTitleCell(Resco.Controls.TextCell c)
            : base(c)
        {
        }

        public override System.Drawing.Color ForeColor
        {
            get
            {
                if (base.CurrentRow["NoteColour"] == null)
                {
                    return base.ForeColor;
                }

                NoteColour noteColour = (NoteColour)(int)base.CurrentRow["NoteColour"];

                if (noteColour == NoteColour.Custom)
                {
                    int customColour;

                    try
                    {
                        // Custom title text comes from CustomTitleTextColour, and a conversion
                        // failure keeps the base foreground.
                        customColour = Convert.ToInt32(MainForm.DatasetManager.Options["CustomTitleTextColour"]);
                    }
                    catch
                    {
                        return base.ForeColor;
                    }

                    return Color.FromArgb(customColour);
                }

                return base.ForeColor;
            }
        }

        public override System.Drawing.Color BackColor
        {
            get
            {
                if (base.CurrentRow["NoteColour"] == null)
                {
                    return base.BackColor;
                }

                NoteColour noteColour = (NoteColour)(int)base.CurrentRow["NoteColour"];

                switch (noteColour)
                {
                    case NoteColour.Yellow:
                        {
                            return ColourConstants.DarkYellow;
                        }
                    case NoteColour.Blue:
                        {
                            return ColourConstants.DarkBlue;
                        }
                    case NoteColour.Green:
                        {
                            return ColourConstants.DarkGreen;
                        }
                    case NoteColour.Red:
                        {
                            return ColourConstants.DarkRed;
                        }
                    case NoteColour.Grey:
                        {
                            return ColourConstants.DarkGrey;
                        }
                    case NoteColour.Custom:
                        {
                            int customColour;

                            try
                            {
                                // The custom title bar falls back to dark lavender when
                                // CustomTitleBarColour cannot be converted.
                                customColour = Convert.ToInt32(MainForm.DatasetManager.Options["CustomTitleBarColour"]);
                            }
                            catch
                            {
                                return ColourConstants.DarkLavender;
                            }

                            return Color.FromArgb(customColour);
                        }
                    default:
                        {
                            return Color.Gold;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Meant for a using block: construction saves the current cursor and shows the wait cursor,
    /// and Dispose puts the saved one back. Nested scopes disposed in reverse order therefore end
    /// on the original cursor.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor oldCursor;

        public WaitCursor()
        {
            // Saved before the switch, so Dispose restores whatever cursor was active, not just
            // the default.
            oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            // Dispose only reassigns the saved cursor, so calling it again just sets the same
            // cursor.
            Cursor.Current = oldCursor;
        }
    }

    /// <summary>
    /// Summary description for Utils.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// The private constructor keeps the class static-only; callers use GetNewGUID directly.
        /// </summary>
        private Utils()
        {
        }

        //Guids: http://cf.opennetcf.org/articles/Guids_part_1_all_you_will_want_to_know.html
        public static Guid GetNewGUID()
        {
            // Generates the value with OpenNETCF's GuidEx and rebuilds a System.Guid from its
            // bytes, so callers get the standard type.
            return new Guid(OpenNETCF.GuidEx.NewGuid().ToByteArray());
        }
    }
}
