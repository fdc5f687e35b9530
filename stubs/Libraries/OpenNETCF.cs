// Stand-in for the parts of the OpenNETCF Smart Device Framework that the program calls
// (EnvironmentEx, GuidEx, EnumEx and a few controls). No registry serves that library for the
// desktop, so these members are written from their callers and hand on to the .NET Framework.
using System;
using System.Drawing;

namespace OpenNETCF
{
	public static class EnvironmentEx
	{
		public enum SpecialFolder { Personal, ApplicationData, Windows }

		public static string NewLine
		{
			get { return Environment.NewLine; }
		}

		public static string GetFolderPath(SpecialFolder folder)
		{
			switch (folder)
			{
				case SpecialFolder.Personal:
					return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				case SpecialFolder.ApplicationData:
					return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				default:
					return Environment.GetFolderPath(Environment.SpecialFolder.Windows);
			}
		}
	}

	public struct GuidEx
	{
		private readonly Guid value;

		public GuidEx(string g)
		{
			value = new Guid(g);
		}

		private GuidEx(Guid g)
		{
			value = g;
		}

		public static GuidEx NewGuid()
		{
			return new GuidEx(Guid.NewGuid());
		}

		public byte[] ToByteArray()
		{
			return value.ToByteArray();
		}
	}

	public static class EnumEx
	{
		public static object Parse(Type enumType, string value, bool ignoreCase)
		{
			return Enum.Parse(enumType, value, ignoreCase);
		}

		public static string[] GetNames(Type enumType)
		{
			return Enum.GetNames(enumType);
		}
	}
}

namespace OpenNETCF.Drawing
{
	public enum ContentAlignment
	{
		MiddleCenter
	}
}

namespace OpenNETCF.Windows.Forms
{
	public enum TextBoxStyle { Default, Numeric }

	public static class Clipboard
	{
		public static void SetClipboardText(string text)
		{
			System.Windows.Forms.Clipboard.SetDataObject(text ?? "", true);
		}

		public static System.Windows.Forms.IDataObject GetDataObject()
		{
			return System.Windows.Forms.Clipboard.GetDataObject();
		}
	}

	public class ButtonEx : System.Windows.Forms.Button
	{
		public new OpenNETCF.Drawing.ContentAlignment ImageAlign
		{
			get { return (OpenNETCF.Drawing.ContentAlignment)Enum.Parse(typeof(OpenNETCF.Drawing.ContentAlignment), base.ImageAlign.ToString()); }
			set { base.ImageAlign = (System.Drawing.ContentAlignment)Enum.Parse(typeof(System.Drawing.ContentAlignment), value.ToString()); }
		}
	}

	public class TextBoxEx : System.Windows.Forms.TextBox
	{
		private TextBoxStyle style;

		public TextBoxStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			if (style == TextBoxStyle.Numeric && !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
			{
				e.Handled = true;
			}
			base.OnKeyPress(e);
		}
	}

	public class CheckBoxEx : System.Windows.Forms.CheckBox
	{
		private System.Windows.Forms.BorderStyle borderStyle;

		public System.Windows.Forms.BorderStyle BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; }
		}

		public Color TextColor
		{
			get { return ForeColor; }
			set { ForeColor = value; }
		}
	}

	public class GroupBox : System.Windows.Forms.GroupBox
	{
	}

	public class ColorDialog
	{
		private readonly System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();

		public bool AllowFullOpen
		{
			get { return dialog.AllowFullOpen; }
			set { dialog.AllowFullOpen = value; }
		}

		public Color Color
		{
			get { return dialog.Color; }
			set
			{
				// Mono's dialog ignores a colour equal to the one it was last given, even after a
				// swatch was clicked, so it is cleared first.
				dialog.Color = Color.Empty;
				dialog.Color = value;
			}
		}

		public int[] CustomColors
		{
			get { return dialog.CustomColors; }
			set { dialog.CustomColors = value; }
		}

		public System.Windows.Forms.DialogResult ShowDialog()
		{
			Color before = dialog.Color;
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			if (result != System.Windows.Forms.DialogResult.OK)
			{
				Color = before;
			}
			return result;
		}
	}
}
