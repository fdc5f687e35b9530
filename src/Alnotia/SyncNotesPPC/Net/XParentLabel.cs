/*
 * A label whose background-painting step does nothing, so only its foreground paint runs.
 */
using System.Windows.Forms;


namespace Alnotia.SyncNotesPPC.Net
{
   public class XParentLabel:Label
    {
       public XParentLabel()
       {
           
       }
       protected override void OnPaintBackground(PaintEventArgs e)
       {
          
       }
    }
}
