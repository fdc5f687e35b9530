// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Pocket PC's soft input panel (a
// device keyboard). There is no such panel on the desktop: this plain stand-in keeps the
// Enabled state, raises EnabledChanged when it changes and reports the desktop left above it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		/// <summary>Height of the device's soft keyboard.</summary>
		private const int PanelHeight = 80;
		private bool enabled;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
				{
					return;
				}
				enabled = value;
				if (EnabledChanged != null)
				{
					EnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		public Rectangle VisibleDesktop
		{
			get
			{
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				if (enabled)
				{
					area.Height -= PanelHeight;
				}
				return area;
			}
		}
	}
}
