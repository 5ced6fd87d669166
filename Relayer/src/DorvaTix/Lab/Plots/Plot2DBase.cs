using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots 
{
	/// <summary>
	/// Title and Visible properties provided by Plot2DGeneric
	/// </summary>
	public abstract class Plot2DBase : Plot2DGeneric 
	{
		private Color foreColor;
		private char pointChar;
		private DashStyle lineStyle;
		private bool lineVisible;
		private Font font;
		private float lineWidth;
		private Color lineColor;
		protected float mCurrentVar;
		protected internal float mVarFirst;
		protected internal float mVarLast;
		protected internal float mVarStep;
		private PlotGlyph glyph;
		private PointF offset;
		private SizeF scaleFactor;

		/// <summary>
		/// Returns the curve point for the current value of mCurrentVar.
		/// </summary>
		protected abstract PointF GetCurrentPoint();

		/// <summary>
		/// Sets the defaults the DefaultValue attributes name: '+' points joined by a solid
		/// 1-pixel line, no offset, unit scale, and a range of -5 to 5 in 200 steps.
		/// </summary>
		protected Plot2DBase()
		{
			foreColor = Color.Black;
			lineColor = Color.Black;
			pointChar = '+';
			lineStyle = DashStyle.Solid;
			lineVisible = true;
			font = new Font("Arial", 8);
			lineWidth = 1;
			scaleFactor = new SizeF(1, 1);
			mVarFirst = -5;
			mVarLast = 5;
			mVarStep = 0.05f;
		}

		protected override void Dispose(bool disposing) 
		{
			try
			{
				if(disposing && font != null)
					font.Dispose();
			}
			finally
			{
				base.Dispose (disposing);
			}
		}

		[XmlIgnore]
		[Description("Color used to paint curve points.")]
		public Color ForeColor 
		{
			get {return foreColor;}
			set {foreColor = value;}
		}

		[XmlElement("ForeColor")]
		[Browsable(false)]
		public string ForeColorHtml
		{
			get {return ColorTranslator.ToHtml(foreColor);}
			set {foreColor = ColorTranslator.FromHtml(value);}
		}

		[Description("Color used to paint the line.")]
		[XmlIgnore]
		public Color LineColor 
		{
			get {return lineColor;}
			set {lineColor = value;}
		}

		[XmlElement("LineColor")]
		[Browsable(false)]
		public string LineColorHtml
		{
			get {return ColorTranslator.ToHtml(lineColor);}
			set {lineColor = ColorTranslator.FromHtml(value);}
		}

		/// <summary>
		/// Symbol used to paint points
		/// </summary>
		[XmlIgnore]
		[Description("The symbol used to draw points.")]
		public PlotGlyph Glyph 
		{
			get 
			{
				if(glyph == null)
					glyph = new PlotGlyph(this);
				return glyph;
			}
		}

		/// <summary>
		/// Symbol used to paint points
		/// </summary>
		[DefaultValue('+')]
		[Browsable(false)]
		public char PointCharacter 
		{
			get {return pointChar;}
			set {pointChar = value;}
		}

		/// <summary>
		/// Specifies how to connect points
		/// </summary>
		[Description("Specifies how to connect points.")]
		[DefaultValue(DashStyle.Solid)]
		public DashStyle LineStyle 
		{
			get {return lineStyle;}
			set {lineStyle = value;}
		}

		/// <summary>
		/// Draws line between points or not
		/// </summary>
		[DefaultValue(true)]
		public bool LineVisible 
		{
			get {return lineVisible;}
			set {lineVisible = value;}
		}

		[XmlIgnore]
		[Browsable(false)]
		public Font DrawFont 
		{
			get {return font;}
			set {font = value;}
		}

		[XmlElement("Font")]
		[Browsable(false)]
		public string FontDescription
		{
			get {return FontSerializer.ToText(font);}
			set {if(font != null) font.Dispose(); font = FontSerializer.FromText(value);}
		}
		[DefaultValue(1.0f)]
		public float LineWidth 
		{
			get {return lineWidth;}
			set 
			{
				// A width of zero is ignored, so the last non-zero width is kept.
				if(value != 0)
					lineWidth = value;
			}
		}
		#region Parameters

		/// <summary>
		/// To plot more or less accurate curves
		/// </summary>
		[Description("The number of steps to complete the drawing.")]
		[Category(Plot2DGeneric.mCategory)]
		[XmlIgnore]
		public int Divisions 
		{
			get 
			{
				// Example: first 0, last 10, step 0.5 gives 20 divisions. A step of zero gives
				// infinity before the cast.
				return (int)Math.Round(((mVarLast - mVarFirst)/mVarStep));
			}
			set 
			{
				// Setting Divisions changes the step over the current range. For example, range 0
				// to 10 with 4 divisions gives a step of 2.5.
				mVarStep = (mVarLast - mVarFirst)/value;
			}
		}

		[TypeConverter(typeof(PointFConverter))]
		public PointF Offset 
		{
			get {return offset;}
			set {offset = value;}
		}

		private bool HasOffset() 
		{
			return offset.X != 0 || offset.Y != 0;
		}

		[TypeConverter(typeof(SizeFConverter))]
		public SizeF ScaleFactor 
		{
			get {return scaleFactor;}
			set 
			{
				// Both factors are multiplied into every drawn coordinate, so zero would collapse
				// the curve to a line or a point.
				if(value.Width == 0 || value.Height == 0){
					throw new ArgumentException("SizeF.Width and SizeF.Height must be nonzero.");
				}
				scaleFactor = value;
			}
		}

		private bool HasScaleFactor() 
		{
			return scaleFactor.Width != 1 || scaleFactor.Height != 1;
		}

		#endregion

		#region Helpers

		protected virtual void Initialize() 
		{
			mCurrentVar = mVarFirst;
		}

		protected virtual bool IsComplete() 
		{
			// Direction follows the sign of the step, so a negative step walks downwards from
			// first to last. Done once the next step would pass the last value by more than half a
			// step, so float rounding keeps the last point and none past it is drawn.
			return mVarStep > 0 ? mCurrentVar + mVarStep / 2 > mVarLast : mCurrentVar + mVarStep / 2 < mVarLast;
		}

		internal bool IsValueInRange(float value) 
		{
			// The value and the bounds are mirrored when the step is negative before the range
			// check.
			float mirrored = Math.Sign(mVarStep)*value;
			return mirrored >= Math.Sign(mVarStep)*mVarFirst && mirrored <= Math.Sign(mVarStep)*mVarLast;
		}

		public void DrawCurve(Graphics gph, int padLeft, int padTop) 
		{
			if(gph != null && CanRender()) 
			{
				Pen linePen = CreateLinePen();
				Brush textBrush = new SolidBrush(foreColor);

				string txt = pointChar.ToString();
				StringFormat strFmt = new StringFormat();
				strFmt.Alignment = StringAlignment.Center;
				strFmt.LineAlignment = StringAlignment.Center;

				float scaleX = ViewportMetrics.ScaleX;
				float scaleY = ViewportMetrics.ScaleY;
				// The rectangle is 1% larger than the viewport extents.
				RectangleF r = new RectangleF(ViewportMetrics.XAxis.Minimum, ViewportMetrics.YAxis.Minimum, 1.01f * ViewportMetrics.XAxis.Span, 1.01f * ViewportMetrics.YAxis.Span);
				// Screen origin: world x maps to (x - viewport left + offset.X) * scaleX +
				// padLeft. The world y axis points up, which is why y is negated below.
				float left = padLeft - (ViewportMetrics.XAxis.Minimum - offset.X) * scaleX;
				float top = padTop + (ViewportMetrics.YAxis.Maximum - offset.Y) * scaleY;

				// batch ?
				bool batch = BatchDrawing;
				int startat = 0;
				int finalStep = 0;
				int increment = 0;

				if(batch)
				{
					FunctionOwner.BatchInit();
					startat = BatchSetup.InitialStep;
					finalStep = BatchSetup.FinalStep;
					increment = BatchSetup.Increment;
				}

				// Without batch mode this runs once, because startat and the limit are both 0.
				// With batch mode it redraws the whole curve after each BatchStep until startat
				// reaches the limit.
				do
				{
					Initialize();

					#region First point

					PointF Pnext1 = GetCurrentPoint();
					PointF Pnext = new PointF(Pnext1.X * scaleX * scaleFactor.Width + left, -(Pnext1.Y * scaleY * scaleFactor.Height) + top);
					if(pointChar != 0 && !float.IsNaN(Pnext1.X) && !float.IsNaN(Pnext1.Y)) gph.DrawString(txt, font, textBrush, Pnext, strFmt);
					#endregion

					while(!IsComplete())
					{
						#region Next points
						mCurrentVar += mVarStep;
						PointF Pnext2 = GetCurrentPoint();
						// Points where f is NaN are skipped. The line then joins the last valid
						// point to the next valid one, and no line leads to the first valid one.
						if(!float.IsNaN(Pnext2.X) && !float.IsNaN(Pnext2.Y))
						{
							PointF P2 = new PointF(Pnext2.X * scaleX * scaleFactor.Width + left, -(Pnext2.Y * scaleY * scaleFactor.Height) + top);
							if(pointChar != 0) gph.DrawString(txt, font, textBrush, P2, strFmt);
							if(lineVisible && !float.IsNaN(Pnext1.X) && !float.IsNaN(Pnext1.Y)) gph.DrawLine(linePen, Pnext, P2);
							Pnext1 = Pnext2;
							Pnext = P2;
						}
						#endregion
					}

					if(batch)
					{
						// If the increment is zero or negative, the loop never ends.
						startat += increment;
						FunctionOwner.BatchStep(startat);
					}
				}
				while(startat < finalStep);

				if(batch)
				{
					FunctionOwner.BatchExit();
				}

				// The pen, brush and format are not disposed if drawing throws.
				linePen.Dispose();
				textBrush.Dispose();
				strFmt.Dispose();
			}
		}

		internal Pen CreateLinePen() 
		{
			Pen p = new Pen(lineColor, lineWidth);
			p.DashStyle = lineStyle;
			return p;
		}
		#endregion
	}
}
