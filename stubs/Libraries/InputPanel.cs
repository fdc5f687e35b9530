// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Pocket PC's soft input panel (a
// device keyboard). There is no such panel on the desktop: this plain stand-in keeps the
// Enabled state, raises EnabledChanged when it changes and reports the desktop left above it
// on the 240x320 Pocket PC screen that the forms are laid out for.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		/// <summary>Height of the device's soft keyboard.</summary>
		private const int PanelHeight = 80;
		/// <summary>The device's screen below its 26-pixel title bar.</summary>
		private static readonly Rectangle Desktop = new Rectangle(0, 26, 240, 320 - 26);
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
				Rectangle area = Desktop;
				if (enabled)
				{
					area.Height -= PanelHeight;
				}
				return area;
			}
		}
	}
}
