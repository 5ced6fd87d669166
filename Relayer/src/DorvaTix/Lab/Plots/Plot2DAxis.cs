/*
 * Maps a value range onto one edge of a rectangular plot area and draws that axis, its tick marks,
 * tick labels, title and optional grid lines with GDI+. SetPlotArea derives a pixel-per-unit scale
 * from the area and the Minimum to Maximum span, then ComputeTicks turns the small and large
 * division steps into pixel positions in mMarks, mDivisions and mStrMarks. DrawAxis and DrawGrid
 * only read those arrays, so SetPlotArea or ComputeTicks must run before either draw method. When
 * AutoAdjust is on, UpdateDivisions picks the division steps from the span. Colors and the font
 * have string twins so XmlSerializer can store them, and the axis owns its font and releases it in
 * Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Xml.Serialization;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
    public sealed class Plot2DAxis : IDisposable
    {
        /// <summary>
        /// Selects the branch in SetPlotArea, ComputeTicks, DrawAxis and DrawGrid: Horizontal maps
        /// values to y coordinates with ticks left of the area and grid lines across it, any other
        /// value maps them to x coordinates along the bottom edge.
        /// </summary>
        internal AxisOrientation orientation;
        private RectangleF mPlotAreaRect;
        /// <summary>
        /// Pixel positions of the large-division ticks, filled by ComputeTicks; mStrMarks holds the
        /// label text for each one at the same index.
        /// </summary>
        private float[] mDivisions;
        /// <summary>
        /// Pixel positions of the small-division ticks, also filled by ComputeTicks.
        /// </summary>
        private float[] mMarks;
        private string[] mStrMarks;
        /// <summary>
        /// Anchor of the tick grid: ticks fall on DivisionBase plus whole multiples of the step, so
        /// base 0.1 with step 0.2 and Minimum -5 starts at -4.9.
        /// </summary>
        private float mDivisionBase;
        private bool mIsLogAxis;
        /// <summary>
        /// Never set within this class; while false, the Minimum and Maximum setters only store the
        /// value.
        /// </summary>
        internal bool isInitialized;
        private string mName;
        private string mTitle;
        private bool mLargeGridVisible;
        private bool mSmallGridVisible;

        /// <summary>
        /// Pixels per value unit, derived in SetPlotArea; negative for Horizontal orientation so
        /// larger values sit higher on screen.
        /// </summary>
        private float mScale = 1;
        private float mMinimum = -5;
        private float mMaximum = 5;
        private float mLargeDivision = 1;
        private float mSmallDivision = 0.2F;
        private TickPosition mLargeDivisionTicks = TickPosition.Outer;
        private TickPosition mSmallDivisionTicks = TickPosition.Outer;
        private bool mAutoAdjust = true;
        private bool mTickLabelsVisible = true;
        /// <summary>
        /// Owned by the axis: replaced and released by the FontText setter and released in Dispose.
        /// </summary>
        private Font mFont = new Font("Arial", 8);
        private Color mForeColor = SystemColors.WindowText;
        private bool mVisible = true;
        private Color mLineColor = SystemColors.WindowText;
        private float mLineWidth = 1;
        private DashStyle mLineStyle = DashStyle.Solid;
        private Color mLargeGridColor = SystemColors.ControlDark;
        private DashStyle mLargeGridStyle = DashStyle.Solid;
        private float mLargeGridWidth = 1;
        private Color mSmallGridColor = SystemColors.Control;
        private DashStyle mSmallGridStyle = DashStyle.Solid;
        private float mSmallGridWidth = 1;

        [CategoryAttribute("(General)"),
        DescriptionAttribute("Smallest value visible.")]
        public float Minimum
        {
            get { return mMinimum; }
            set
            {
                mMinimum = value;
                // Only the division steps change here; pixel positions are recomputed only when
                // SetPlotArea or ComputeTicks runs next.
                if (isInitialized && mAutoAdjust)
                {
                    UpdateDivisions();
                }
            }
        }

        [CategoryAttribute("(General)"),
        DescriptionAttribute("The largest value visible.")]
        public float Maximum
        {
            get { return mMaximum; }
            set
            {
                mMaximum = value;
                if (isInitialized && mAutoAdjust)
                {
                    UpdateDivisions();
                }
            }
        }

        [CategoryAttribute("(General)")]
        public float LargeDivision
        {
            get { return mLargeDivision; }
            set { mLargeDivision = value; }
        }

        [CategoryAttribute("(General)")]
        public float SmallDivision
        {
            get { return mSmallDivision; }
            set { mSmallDivision = value; }
        }

        [CategoryAttribute("(General)"),
        DefaultValue(0F)]
        public float DivisionBase
        {
            get { return mDivisionBase; }
            set { mDivisionBase = value; }
        }

        [CategoryAttribute("(General)"),
        DefaultValue(false),
        DescriptionAttribute("Sets the axis as a log axis."),
        BrowsableAttribute(false)]
        public bool IsLogAxis
        {
            get { return mIsLogAxis; }
            set { mIsLogAxis = value; }
        }

        [CategoryAttribute("(General)"),
        DefaultValue(TickPosition.Outer)]
        public TickPosition LargeDivisionTicks
        {
            get { return mLargeDivisionTicks; }
            set { mLargeDivisionTicks = value; }
        }

        [CategoryAttribute("(General)"),
        DefaultValue(TickPosition.Outer)]
        public TickPosition SmallDivisionTicks
        {
            get { return mSmallDivisionTicks; }
            set { mSmallDivisionTicks = value; }
        }

        [CategoryAttribute("(General)"),
        DefaultValue(true)]
        public bool AutoAdjust
        {
            get { return mAutoAdjust; }
            set 
            {
                // Switching from off to on recomputes the steps at once from the current range,
                // before the flag is stored and without checking isInitialized.
                if (value == true && mAutoAdjust == false)
                {
                    UpdateDivisions();
                }
                mAutoAdjust = value; 
            }
        }

        [BrowsableAttribute(false)]
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// Name has no public setter, only this internal one.
        /// </summary>
        internal void SetName(string value){
            mName = value;
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        [DefaultValue(true),
        DescriptionAttribute("Determines whether values associated with ticks are visible.")]
        public bool TickLabelsVisible
        {
            get { return mTickLabelsVisible; }
            set { mTickLabelsVisible = value; }
        }

        //---> Font
        [XmlIgnoreAttribute]
        public Font Font
        {
            get { return mFont; }
            set { mFont = value; }
        }
        // XmlSerializer does not accept a return type of Font.
        [BrowsableAttribute(false),
        XmlElement("Font")]
        public string FontText
        {
            // The font is stored as text through FontSerializer, and reading it back replaces the
            // current font object, which is released.
            get { return FontSerializer.ToText(mFont); }
            set { if (mFont != null) mFont.Dispose(); mFont = FontSerializer.FromText(value); }
        }

        //---> ForeColor
        [XmlIgnoreAttribute]
        public Color ForeColor
        {
            get { return mForeColor; }
            set { mForeColor = value; }
        }
        // XmlSerializer does not accept a return type of Color.
        [BrowsableAttribute(false),
        XmlElement("ForeColor")]
        public string ForeColorHtml
        {
            // Round-trips through HTML color text; the same pattern backs LineColorHtml,
            // LargeGridColorHtml and SmallGridColorHtml.
            get { return ColorTranslator.ToHtml(mForeColor); }
            set { mForeColor = ColorTranslator.FromHtml(value); }
        }

        [DefaultValue(true)]
        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        //---> LineColor
        [XmlIgnoreAttribute]
        public Color LineColor
        {
            get { return mLineColor; }
            set { mLineColor = value; }
        }
        // XmlSerializer does not accept a return type of Color.
        [BrowsableAttribute(false),
        XmlElement("LineColor")]
        public string LineColorHtml
        {
            get { return ColorTranslator.ToHtml(mLineColor); }
            set { mLineColor = ColorTranslator.FromHtml(value); }
        }

        [DefaultValue(1F)]
        public float LineWidth
        {
            get { return mLineWidth; }
            set
            {
                // A zero width is ignored and the previous width kept; negative values are stored
                // as given.
                if (value != 0)
                {
                    mLineWidth = value;
                }
            }
        }

        [DefaultValue(DashStyle.Solid)]
        public DashStyle LineStyle
        {
            get { return mLineStyle; }
            set { mLineStyle = value; }
        }

        //---> Grid
        [CategoryAttribute("Grid"),
        DefaultValue(false)]
        public bool LargeGridVisible
        {
            get { return mLargeGridVisible; }
            set { mLargeGridVisible = value; }
        }

        [CategoryAttribute("Grid"),
        XmlIgnoreAttribute]
        public Color LargeGridColor
        {
            get { return mLargeGridColor; }
            set { mLargeGridColor = value; }
        }
        [BrowsableAttribute(false),
        XmlElement("LargeGridColor")]
        public string LargeGridColorHtml
        {
            get { return ColorTranslator.ToHtml(mLargeGridColor); }
            set { mLargeGridColor = ColorTranslator.FromHtml(value); }
        }

        [CategoryAttribute("Grid"),
        DefaultValue(DashStyle.Solid)]
        public DashStyle LargeGridStyle
        {
            get { return mLargeGridStyle; }
            set { mLargeGridStyle = value; }
        }

        [CategoryAttribute("Grid"),
        DefaultValue(1F)]
        public float LargeGridWidth
        {
            get { return mLargeGridWidth; }
            set { mLargeGridWidth = value; }
        }

        [CategoryAttribute("Grid"),
        DefaultValue(false)]
        public bool SmallGridVisible
        {
            get { return mSmallGridVisible; }
            set { mSmallGridVisible = value; }
        }

        [CategoryAttribute("Grid"),
        XmlIgnoreAttribute]
        public Color SmallGridColor
        {
            get { return mSmallGridColor; }
            set { mSmallGridColor = value; }
        }
        [BrowsableAttribute(false),
        XmlElement("SmallGridColor")]
        public string SmallGridColorHtml
        {
            get { return ColorTranslator.ToHtml(mSmallGridColor); }
            set { mSmallGridColor = ColorTranslator.FromHtml(value); }
        }

        [CategoryAttribute("Grid"),
        DefaultValue(DashStyle.Solid)]
        public DashStyle SmallGridStyle
        {
            get { return mSmallGridStyle; }
            set { mSmallGridStyle = value; }
        }

        [CategoryAttribute("Grid"),
        DefaultValue(1F)]
        public float SmallGridWidth
        {
            get { return mSmallGridWidth; }
            set { mSmallGridWidth = value; }
        }

        public void DrawAxis(Graphics gph)
        {
            // Draws nothing when Visible is false or gph is null. Small ticks are 2*LineWidth long
            // and large ticks twice that, each drawn only in the Outer position; labels are drawn
            // inside the large-tick loop, so they appear only when LargeDivisionTicks is Outer and
            // TickLabelsVisible is true.
            if (mVisible && gph != null)
            {
                Pen linePen = new Pen(mLineColor);
                linePen.DashStyle = mLineStyle;
                linePen.Width = mLineWidth;
                Brush textBrush = new SolidBrush(mForeColor);
                StringFormat format = new StringFormat();
                float axisEndPoint;
                float divEndPoint;
                float doubleLineWidth = 2 * mLineWidth;
                // Any orientation but Horizontal: the axis runs along the bottom edge of the plot
                // area and ticks hang below it.
                if (orientation != AxisOrientation.Horizontal)
                {
                    format.LineAlignment = StringAlignment.Near;
                    format.Alignment = StringAlignment.Center;
                    axisEndPoint = mPlotAreaRect.Bottom;
                    float tPoint;
                    float labelPointY;

                    if (mSmallDivisionTicks == TickPosition.Outer)
                    {
                        divEndPoint = axisEndPoint + doubleLineWidth;
                        for (int i = 0; i < mMarks.Length; i++)
                        {
                            tPoint = mMarks[i];
                            gph.DrawLine(linePen, tPoint, axisEndPoint, tPoint, divEndPoint);
                        }
                    }
                    // Computed before the large-tick length doubles: with LineWidth 1, small ticks
                    // end at Bottom+2, large ticks at Bottom+4, and labels start at Bottom+5.
                    labelPointY = axisEndPoint + doubleLineWidth + 3;
                    if (mLargeDivisionTicks == TickPosition.Outer)
                    {
                        doubleLineWidth *= 2;
                        divEndPoint = axisEndPoint + doubleLineWidth;
                        for (int i = 0; i < mDivisions.Length; i++)
                        {
                            tPoint = mDivisions[i];
                            gph.DrawLine(linePen, tPoint, axisEndPoint, tPoint, divEndPoint);
                            if (mTickLabelsVisible)
                            {
                                // mStrMarks has the same length and order as mDivisions, both
                                // sized together in ComputeTicks.
                                gph.DrawString(mStrMarks[i], mFont, textBrush, tPoint, labelPointY, format);
                            }
                        }
                    }

                    gph.DrawLine(linePen, mPlotAreaRect.Left, mPlotAreaRect.Bottom, mPlotAreaRect.Right, mPlotAreaRect.Bottom);
                    format.Alignment = StringAlignment.Far;
                    // The title is right-aligned to the area's right edge, one font height below
                    // the tick labels.
                    gph.DrawString(mTitle, mFont,
                        textBrush, mPlotAreaRect.Right, labelPointY + mFont.Height, format);
                }
                else
                {
                    // Horizontal: the axis line sits one pixel left of the plot area, ticks point
                    // left, and labels are right-aligned against them.
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Far;
                    axisEndPoint = mPlotAreaRect.Left - 1;
                    float tPoint;

                    if (mSmallDivisionTicks == TickPosition.Outer)
                    {
                        divEndPoint = axisEndPoint - doubleLineWidth;
                        for (int i = 0; i < mMarks.Length; i++)
                        {
                            tPoint = mMarks[i];
                            gph.DrawLine(linePen, divEndPoint, tPoint, axisEndPoint, tPoint);
                        }
                    }

                    float labelPointX = axisEndPoint - doubleLineWidth - 3;
                    if (mLargeDivisionTicks == TickPosition.Outer)
                    {
                        doubleLineWidth *= 2;
                        divEndPoint = axisEndPoint - doubleLineWidth;
                        for (int i = 0; i < mDivisions.Length; i++)
                        {
                            tPoint = mDivisions[i];
                            gph.DrawLine(linePen, divEndPoint, tPoint, axisEndPoint, tPoint);
                            if (mTickLabelsVisible)
                            {
                                gph.DrawString(mStrMarks[i], mFont, textBrush, labelPointX, tPoint, format);
                            }
                        }
                    }

                    gph.DrawLine(linePen, mPlotAreaRect.Left - 1, mPlotAreaRect.Bottom, mPlotAreaRect.Left - 1, mPlotAreaRect.Top);
                    format.Alignment = StringAlignment.Near;
                    // The title sits above the top-left corner, shifted left by the width of one
                    // underscore from the labels' right edge.
                    gph.DrawString(mTitle, mFont,
                        textBrush, labelPointX - gph.MeasureString("_", mFont).Width, mPlotAreaRect.Top - mFont.Height, format);
                }

                // The pen, brush and format are created on every draw and released here. The font
                // remains owned by the axis.
                linePen.Dispose();
                textBrush.Dispose();
                format.Dispose();
            }
        }

        internal void SetPlotArea(RectangleF plotAreaRect)
        {
            // Scale is area size over the value span; Minimum -5, Maximum 5 and a 200-pixel-high
            // area give -20 pixels per unit for Horizontal.
            if (orientation == AxisOrientation.Horizontal)
            {
                mScale = -plotAreaRect.Height / (mMaximum - mMinimum);
            }
            else
            {
                mScale = plotAreaRect.Width / (mMaximum - mMinimum);
            }
            // Stored before ComputeTicks because tick positions are measured from its Bottom or
            // Left edge.
            mPlotAreaRect = plotAreaRect;
            ComputeTicks();
        }

        internal void ComputeTicks()
        {
            float axisBasePoint;
            if (orientation == AxisOrientation.Horizontal)
            {
                axisBasePoint = mPlotAreaRect.Bottom;
            }
            else
            {
                axisBasePoint = mPlotAreaRect.Left;
            }

            // The first tick is the smallest DivisionBase + k*step not below Minimum; with the
            // defaults (-5 to 5, small step 0.2, base 0) it is ceil(-25)*0.2 = -5.
            float theValue = (float)Math.Ceiling((mMinimum - mDivisionBase) / mSmallDivision) * mSmallDivision + mDivisionBase;
            // The extra SmallDivision/8 keeps a tick landing exactly on Maximum despite float
            // rounding: ceil(10.025/0.2) = 51 marks from -5 to 5.
            mMarks = new float[(int)Math.Ceiling((Math.Abs((mMaximum - theValue)) + mSmallDivision / 8) / mSmallDivision)];

            for (int i = 0; i < mMarks.Length; i++)
            {
                // Offset from Minimum times mScale, from the base edge; with scale -20 and Bottom
                // 300, value 0 maps to 5*-20+300 = 200.
                mMarks[i] = (theValue - mMinimum) * mScale + axisBasePoint;
                theValue += mSmallDivision;
            }

            theValue = (float)Math.Ceiling((mMinimum - mDivisionBase) / mLargeDivision) * mLargeDivision + mDivisionBase;
            // With the default large step of 1 this gives ceil(10.025/1) = 11 divisions labelled
            // -5 to 5.
            mDivisions = new float[(int)Math.Ceiling((Math.Abs((mMaximum - theValue)) + mSmallDivision / 8) / mLargeDivision)];
            mStrMarks = new string[mDivisions.Length];

            for (int i = 0; i < mDivisions.Length; i++)
            {
                mDivisions[i] = (theValue - mMinimum) * mScale + axisBasePoint;
                mStrMarks[i] = theValue.ToString();
                // Values advance by repeated addition of the step, so each label text comes from
                // the running float sum.
                theValue += mLargeDivision;
            }
        }

        internal void DrawGrid(Graphics g)
        {
            // Draws nothing when g is null. Pens exist only for visible grids and are released at
            // the end. Horizontal orientation draws lines across the full width at each tick's y
            // position; other orientations draw lines over the full height at each x position. The
            // small grid is drawn first so large grid lines cover it.
            if (g != null)
            {
                //---> Small grid
                Pen smallPen = null;
                if (mSmallGridVisible)
                {
                    smallPen = new Pen(mSmallGridColor);
                    smallPen.DashStyle = mSmallGridStyle;
                    smallPen.Width = mSmallGridWidth;
                }
                //---->Large grid
                Pen largePen = null;
                if (mLargeGridVisible)
                {
                    largePen = new Pen(mLargeGridColor);
                    largePen.DashStyle = mLargeGridStyle;
                    largePen.Width = mLargeGridWidth;
                }

                if (orientation == AxisOrientation.Horizontal)
                {
                    float linePointX1 = mPlotAreaRect.Left;
                    float linePointX2 = mPlotAreaRect.Right;
                    if (mSmallGridVisible)
                    {
                        for (int i = 0; i < mMarks.Length; i++)
                        {
                            float divPoint = mMarks[i];
                            g.DrawLine(smallPen, linePointX1, divPoint, linePointX2, divPoint);
                        }
                    }
                    if (mLargeGridVisible)
                    {
                        for (int i = 0; i < mDivisions.Length; i++)
                        {
                            float divPoint = mDivisions[i];
                            g.DrawLine(largePen, linePointX1, divPoint, linePointX2, divPoint);
                        }
                    }
                }
                else
                {
                    float linePointY1 = mPlotAreaRect.Top;
                    float linePointY2 = mPlotAreaRect.Bottom;

                    if (mSmallGridVisible)
                    {
                        for (int i = 0; i < mMarks.Length; i++)
                        {
                            float divPoint = mMarks[i];
                            g.DrawLine(smallPen, divPoint, linePointY1, divPoint, linePointY2);
                        }
                    }

                    if (mLargeGridVisible)
                    {
                        for (int i = 0; i < mDivisions.Length; i++)
                        {
                            float divPoint = mDivisions[i];
                            g.DrawLine(largePen, divPoint, linePointY1, divPoint, linePointY2);
                        }
                    }
                }

                if (smallPen != null)
                {
                    smallPen.Dispose();
                }
                if (largePen != null)
                {
                    largePen.Dispose();
                }
            }
        }

        [BrowsableAttribute(false)]
        public float Span
        {
            get { return mMaximum - mMinimum; }
        }

        public void SetTitle(string value) { Title = value; }

        public void UpdateDivisions()
        {
            // The large step is half the power of ten at or below twice the span: span 10 gives
            // floor(log10 20) = 1, so 10/2 = 5 and a small step of 1; span 3 gives floor(log10 6)
            // = 0, so 0.5 and 0.1.
            LargeDivision = Convert.ToSingle(Math.Pow(10, Math.Floor(Math.Log10((mMaximum - mMinimum) * 2)))) / 2;
            SmallDivision = mLargeDivision / 5;
        }

        public void Dispose()
        {
            // Releases only the font; pens and brushes are never kept between draw calls.
            if (mFont != null)
            {
                mFont.Dispose();
            }
        }
    }
}
