/*
 * Declares the note colour choices, the sync states and the sync result kinds shared across the
 * app.
 */
namespace Alnotia.SyncNotes.Shared
{
    public enum NoteColour
    {
        Yellow, Blue, Green, Red, Grey, Custom
    }

    public enum SyncStates
    {
        New=1, Synced=2, Modified=3, Deleted=4 
    }

    public enum SyncResults
    {
        Delete=1, Conflict=2, Add=3, Update=4
    }
}
