using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// The chart's window: its size, colours, title and the padding between the window edge and
	/// the plot area, where the axes and their labels are drawn. Colours and the font have string
	/// forms for XmlSerializer.
	/// </summary>
	public sealed class Plot2DArea : IDisposable
	{
		private Color areaColor = Color.White;
		private Color backColor = Color.Transparent;
		private PaddingEdges padding = new PaddingEdges();
		private Size size = new Size(440, 304);
		private string title = "";
		private Font titleFont = new Font("Arial", 10, FontStyle.Bold);
		private Color titleForeColor = SystemColors.WindowText;

		public Plot2DArea()
		{
		}

		[XmlIgnore]
		[Description("Colour of the plot area inside the axes.")]
		public Color AreaColor
		{
			get {return areaColor;}
			set {areaColor = value;}
		}

		[XmlElement("AreaColor")]
		[Browsable(false)]
		public string AreaColorHtml
		{
			get {return ColorTranslator.ToHtml(areaColor);}
			set {areaColor = ColorTranslator.FromHtml(value);}
		}

		[XmlIgnore]
		[Description("Colour around the plot area.")]
		public Color BackColor
		{
			get {return backColor;}
			set {backColor = value;}
		}

		[XmlElement("BackColor")]
		[Browsable(false)]
		public string BackColorHtml
		{
			get {return ColorTranslator.ToHtml(backColor);}
			set {backColor = ColorTranslator.FromHtml(value);}
		}

		[TypeConverter(typeof(BasicExpandableObjectConverter))]
		[Description("Space between the window edges and the plot area.")]
		public PaddingEdges Padding
		{
			get {return padding;}
			set {padding = value != null ? value : new PaddingEdges();}
		}

		public Size Size
		{
			get {return size;}
			set {size = value;}
		}

		[DefaultValue("")]
		public string Title
		{
			get {return title;}
			set {title = value;}
		}

		[XmlIgnore]
		public Font TitleFont
		{
			get {return titleFont;}
			set {titleFont = value;}
		}

		[XmlElement("TitleFont")]
		[Browsable(false)]
		public string TitleFontDescription
		{
			get {return FontSerializer.ToText(titleFont);}
			set {titleFont = FontSerializer.FromText(value);}
		}

		[XmlIgnore]
		public Color TitleForeColor
		{
			get {return titleForeColor;}
			set {titleForeColor = value;}
		}

		[XmlElement("TitleForeColor")]
		[Browsable(false)]
		public string TitleForeColorHtml
		{
			get {return ColorTranslator.ToHtml(titleForeColor);}
			set {titleForeColor = ColorTranslator.FromHtml(value);}
		}

		/// <summary>
		/// The plot area inside the given window bounds, the padding taken off every edge; never
		/// smaller than one pixel.
		/// </summary>
		public Rectangle GetInnerBounds(Rectangle bounds)
		{
			return new Rectangle(bounds.Left + padding.Left, bounds.Top + padding.Top,
				Math.Max(1, bounds.Width - padding.Left - padding.Right),
				Math.Max(1, bounds.Height - padding.Top - padding.Bottom));
		}

		public void Dispose()
		{
			if(titleFont != null)
			{
				titleFont.Dispose();
			}
		}
	}
}
