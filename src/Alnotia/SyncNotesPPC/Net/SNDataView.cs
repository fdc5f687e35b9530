using System.Data;
using System.ComponentModel;

namespace Alnotia.SyncNotesPPC.Net
{
	/// <summary>
	/// SNDataView Adds ability to suppress changes in the notes data.
	/// Suppressed changes will not affect the UI.
	/// </summary>
	internal class SNDataView : DataView
	{
		private bool suppress = false;

		internal bool Suppress 
		{
			get 
			{
				return suppress;
			}
			set 
			{
				suppress = value;
			}
		}

		internal SNDataView(DataTable t) : base(t) 
		{
		}

		/// <summary>
		/// Notifications raised while Suppress is true are dropped, not deferred. Nothing replays
		/// them when Suppress is set back to false.
		/// </summary>
		protected override void OnListChanged(ListChangedEventArgs e) 
		{
			if (!suppress) 
			{
				base.OnListChanged(e);
			}
		}
	}
}
