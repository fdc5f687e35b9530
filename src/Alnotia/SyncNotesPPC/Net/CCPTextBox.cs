/*
 * A text box that adds cut, copy and paste by editing its own Text string and exchanging text with
 * the clipboard. Cut and both Paste overloads rebuild Text from SelectionStart and
 * SelectionLength. The parameterless Paste reads clipboard text and passes it to Paste(string).
 * CanPaste checks the same three text formats that Paste reads.
 */
using System;
using System.Windows.Forms;

namespace Alnotia.SyncNotesPPC.Net
{
    using OpenNETCF.Windows.Forms;

    public class CCPTextBox : System.Windows.Forms.TextBox
    {
        public CCPTextBox()
        {

        }
        public void Cut()
        {
            int l = SelectionLength;
            // With no selection, nothing is copied or removed.
            if (l > 0)
            {
                Clipboard.SetClipboardText(SelectedText);
                string s = Text;
                int i = SelectionStart;
                // Replacing Text drops the selected span, and the caret position is not restored
                // here.
                Text = s.Remove(i, l);
            }
        }

        public void Copy()
        {
            Clipboard.SetClipboardText(SelectedText);
        }
        public void Paste()
        {
            string s = null;
            try
            {
                IDataObject d = Clipboard.GetDataObject();
                // Formats are tried in the order Text, OemText, UnicodeText, and the first one
                // present supplies the string.
                if (d != null)
                    if (d.GetDataPresent(DataFormats.Text))
                        s = Convert.ToString(d.GetData(DataFormats.Text));
                    else if (d.GetDataPresent(DataFormats.OemText))
                        s = Convert.ToString(d.GetData(DataFormats.OemText));
                    else if (d.GetDataPresent(DataFormats.UnicodeText))
                        s = Convert.ToString(d.GetData(DataFormats.UnicodeText));
                if (s != null)
                    Paste(s);
            }
            catch { }
        }

        public void Paste(string newStuff)
        {
            try
            {
                string s = Text;
                int i = SelectionStart;
                int l = SelectionLength;
                // Example: Text "abcdef", start 1, length 2 and newStuff "XY" give "adef", then
                // "aXYdef".
                if (l > 0)
                    s = s.Remove(i, l);
                Text = s.Insert(i, newStuff);
            }
            catch { }
        }

        public bool CanCopyOrCut
        {
            get
            {
                return (SelectionLength > 0);
            }
        }

        public bool CanPaste
        {
            get
            {
                return CheckForClipboardData();
            }
        }

        private bool CheckForClipboardData()
        {
            try
            {
                IDataObject d = Clipboard.GetDataObject();

                // The non-short-circuit | queries all three formats, and any exception falls
                // through to false.
                if (d != null)
                    return d.GetDataPresent(DataFormats.Text) | d.GetDataPresent(DataFormats.OemText) | d.GetDataPresent(DataFormats.UnicodeText);
            }
            catch { }

            return false;
        }


    }
}
