/*
 * Wraps a System.Drawing.Color so XML serialization can store it as element text through Default.
 * Implicit conversions work in both directions, and a new instance is black.
 */
namespace ShotAnalyzer.BE
{
  using System;
  using System.Xml.Serialization;


  /// <summary>
  /// Color with XML serialization support
  /// </summary>
	public class XmlColor
	{
		private System.Drawing.Color color_ = System.Drawing.Color.Black;

		public XmlColor()
		{
		}
		
		public XmlColor(System.Drawing.Color c)
		{
			color_ = c;
		}

		public static implicit operator System.Drawing.Color(XmlColor x)
		{
			return x.color_;
		}

		public static implicit operator XmlColor(System.Drawing.Color c)
		{
			return new XmlColor(c);
		}

		public static string FromColor(System.Drawing.Color color)
		{
			if (color.IsNamedColor)
			{
				return color.Name;
			}
			else
			{
				int argb = color.ToArgb();
				// An unnamed opaque color drops its alpha byte: opaque red gives "#FF0000", and
				// red with alpha 0x80 gives "#80FF0000".
				if (((argb >> 24) & 0xFF) == 0xFF)
				{
					return String.Format("#{0:X6}", (argb & 0xFFFFFF));
				}
				else
				{
					return String.Format("#{0:X8}", argb);
				}
			}
		}

		public static System.Drawing.Color ToColor(string value)
		{
			try
			{
				if (value[0] == '#')
				{
					// Six hex digits get alpha 0xFF added, and eight digits are read as full ARGB,
					// so "#FF0000" reads back as opaque red.
					return System.Drawing.Color.FromArgb(((value.Length > 7) ? 0 : unchecked((int)0xFF000000)) + Int32.Parse(value.Substring(1), System.Globalization.NumberStyles.HexNumber));
				}
				else
				{
					return System.Drawing.Color.FromName(value);
				}
			}
			catch (Exception)
			{
			}
			// Any exception while parsing, such as null input or bad hex, gives black.
			return System.Drawing.Color.Black;
		}

		[XmlText]
		public string Default
		{
			get
			{
				return FromColor(color_);
			}
			set
			{
				color_ = ToColor(value);
			}
		}
	}
	
}
