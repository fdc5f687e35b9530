/*
 * Lists the three actions the app offers on click: edit in place, edit full screen, or do nothing.
 */
namespace Alnotia.SyncNotesPPC.Net
{
    public enum ClickAction
    {
        EditInPlace, EditFullScreen, DoNothing
    }
}
