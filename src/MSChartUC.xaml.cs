/*
 * Wraps a Windows Forms chart with one chart area and one series so WPF screens can drive it
 * through simple properties. The constructor applies a dark style and creates the series through
 * SetChartStyle and InitSeries1, and most properties then forward straight to chartArea1, its axes
 * or series1, so they rely on that setup. When the user zooms or scrolls along X and
 * AxisXViewSize2ShowValueLabel is non-zero, the series switches between a labelled line with
 * markers and a plain fast line. Helpers fill or edit the series, pad the Y range around given
 * data, and save or copy the chart as an image.
 */
namespace AlarmCenter.GWUserControlLibrary
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using ICSharpCode.Core;

    /// <summary>
    /// MSChartUC.xaml 的交互逻辑 
    /// </summary>
    public partial class MSChartUC : System.Windows.Controls.UserControl
    {
        public MSChartUC()
        {
            InitializeComponent();
            SetChartStyle();

            // Both button tooltips are localised through the resource service.
            this.CopyImage.ToolTip = ResourceService.GetString("AlarmCenter.addin.CurveScan.CopyCurveImage");
            this.SaveImage.ToolTip = ResourceService.GetString("AlarmCenter.addin.CurveScan.SaveCurveImage");
        }

        public Chart Chart1
        {
            get { return chart1; }
        }

        /// <summary>
        /// After construction this is the chart's series in slot 0; both the setter below and
        /// InitSeries1 replace that slot.
        /// </summary>
        private Series series1;
        public Series Series1
        {
            get { return series1; }
            set
            {
                // The new series takes the old one's place in the chart, as in InitSeries1. The old
                // series is disposed, so it must not be used after assigning a new one.
                if (series1 != null)
                {
                    // No styling is applied here, unlike InitSeries1, so the assigned series keeps
                    // its own name, colours and chart area.
                    this.chart1.Series[0] = value;
                    series1.Dispose();
                }
                else
                {
                    this.chart1.Series.Add(value);
                }
                series1 = value;
            }

        }


        public ChartArea ChartArea1
        {
            get { return chartArea1; }
        }

        public string ChartTitle
        {
            get { return this.title1.Text; }
            set { this.title1.Text = value; }
        }

        public string AxisXTitle
        {
            get { return chartArea1.AxisX.Title; }
            set { chartArea1.AxisX.Title = value; }
        }

        public string AxisYTitle
        {
            get { return chartArea1.AxisY.Title; }
            set { chartArea1.AxisY.Title = value; }
        }

        /// <summary>
        /// Limits are in X-axis units; with DateTime X values these are OLE Automation dates, as
        /// the realtime control passes.
        /// </summary>
        public double AxisXMinimum
        {
            get { return this.chartArea1.AxisX.Minimum; }
            set { this.chartArea1.AxisX.Minimum = value; }
        }

        public double AxisXMaximum
        {
            get { return this.chartArea1.AxisX.Maximum; }
            set { this.chartArea1.AxisX.Maximum = value; }
        }

        /// <summary>
        /// Set directly or through SetChartAxisYMinMaxValue, which pads the data range first.
        /// </summary>
        public double AxisYMinimum
        {
            get { return this.chartArea1.AxisY.Minimum; }
            set { this.chartArea1.AxisY.Minimum = value; }
        }

        public double AxisYMaximum
        {
            get { return this.chartArea1.AxisY.Maximum; }
            set { this.chartArea1.AxisY.Maximum = value; }
        }

        public string AxisXLabelStyleFormat
        {
            get { return chartArea1.AxisX.LabelStyle.Format; }
            set { chartArea1.AxisX.LabelStyle.Format = value; }
        }

        public string AxisYLabelStyleFormat
        {
            get { return chartArea1.AxisY.LabelStyle.Format; }
            set { chartArea1.AxisY.LabelStyle.Format = value; }
        }

        /// <summary>
        /// SetChartStyle turns both cursor options on; a live view can turn them off through these
        /// two properties.
        /// </summary>
        public bool CursorXIsUserEnabled
        {
            get { return chartArea1.CursorX.IsUserEnabled; }
            set { chartArea1.CursorX.IsUserEnabled = value; }
        }

        public bool CursorXIsUserSelectionEnabled
        {
            get { return chartArea1.CursorX.IsUserSelectionEnabled; }
            set { chartArea1.CursorX.IsUserSelectionEnabled = value; }
        }

        public double CursorXInterval
        {
            get { return chartArea1.CursorX.Interval; }
            set { chartArea1.CursorX.Interval = value; }
        }

        /// <summary>
        /// 序列1的颜色
        /// </summary>
        public System.Drawing.Color Series1Color
        {
            get { return series1.Color; }
            set { series1.Color = value; }
        }

        public void SetSeries1Color(int a, int r, int g, int b)
        {
            // Each component must be 0 to 255, as Color.FromArgb requires.
            series1.Color = System.Drawing.Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// 序列1的标签前缀
        /// </summary>
        public string Series1Label
        {
            get { return series1.Label; }
            set { series1.Label = value; }
        }

        /// <summary>
        /// 序列1的标签工具提示
        /// </summary>
        public string Series1LabelToolTip
        {
            get { return series1.LabelToolTip; }
            set { series1.LabelToolTip = value; }
        }


        public bool IsFastLineOfSeries1ChartType
        {
            // Only FastLine reads as true, so a StepLine set by ShowValueLabel also reads as
            // false; setting false always gives Line.
            get { return series1.ChartType == SeriesChartType.FastLine; }
            set
            {
                series1.ChartType = value
                                        ? SeriesChartType.FastLine
                                        : SeriesChartType.Line;
            }
        }

        public bool IsDoubleOfSeries1XValueType
        {
            // False chooses DateTime, so double X values are read as OLE Automation dates by label
            // formats such as mm:ss.
            get { return series1.XValueType == ChartValueType.Double; }
            set
            {
                series1.XValueType = value
                                         ? ChartValueType.Double
                                         : ChartValueType.DateTime;
            }
        }

        /// <summary>
        /// Read by ShowValueLabel: true draws the zoomed-in series as steps instead of straight
        /// segments.
        /// </summary>
        public bool IsDetailStepLine { get; set; }

        /// <summary>
        /// 设置横坐标上显示的长度，决定每屏显示的点数
        /// </summary>
        public double AxisXScaleViewSize
        {
            get { return this.chartArea1.AxisX.ScaleView.Size; }
            set { this.chartArea1.AxisX.ScaleView.Size = value; }
        }

        /// <summary>
        /// 横坐标上所显示的点数小于该属性值时显示点上的数据标签
        /// </summary>
        public double AxisXViewSize2ShowValueLabel { get; set; }

        /// <summary>
        /// 序列1的点数
        /// </summary>
        public int Series1PointsCount
        {
            get { return series1.Points.Count; }
        }

        /// <summary>
        /// 向Series1序列中设置一组点记录，传入的是等长的XY数组
        /// </summary>
        public void SetSeries1XYPoints(float[] arrXPoints, float[] arrYPoints)
        {
            // Arrays of different lengths are rejected without touching the current points; equal
            // lengths replace every point, and two empty arrays just clear the series.
            int xLen = arrXPoints.Length;
            int yLen = arrYPoints.Length;
            if(xLen!=yLen)
                return;

            series1.Points.Clear();
            for (int i = 0; i < xLen; i++)
            {
                series1.Points.AddXY(arrXPoints[i], arrYPoints[i]);
            }
        }

        /// <summary>
        /// 向Series1序列中设置一组点记录，传入的是等长的XY数组
        /// </summary>
        public void SetSeries1XYPoints(double[] arrXPoints, double[] arrYPoints)
        {
            // Same rules as the float overload: mismatched lengths leave the series unchanged.
            int xLen = arrXPoints.Length;
            int yLen = arrYPoints.Length;
            if (xLen != yLen)
                return;

            series1.Points.Clear();
            for (int i = 0; i < xLen; i++)
            {
                series1.Points.AddXY(arrXPoints[i], arrYPoints[i]);
            }
        }

        public void AddSeries1XYPoint(object valX, object valY)
        {
            this.series1.Points.AddXY(Convert.ToDouble(valX), Convert.ToDouble(valY));
        }

        public void RemoveSeries1Point(int index)
        {
            // When points are only appended, index 0 is the oldest, which is how the realtime
            // control slides its window.
            this.series1.Points.RemoveAt(index);
        }

        public void ClearSeries1Points()
        {
            this.series1.Points.Clear();
        }

        public void InitSeries1()
        {
            // The first call adds the series; later calls put a fresh, empty series into slot 0,
            // so the previous points leave the chart.
            if (series1 == null)
            {
                series1 = new Series();
                this.chart1.Series.Add(series1);
            }
            else
            {
                //重新初始化对象，清空其中的元素，
                //然后将新序列加入到图表控件中，
                series1 = new Series();
                this.chart1.Series[0] = series1;
            }

            series1.SmartLabelStyle.CalloutLineColor = System.Drawing.Color.FromArgb(60, 150, 50);
            series1.LabelForeColor = System.Drawing.Color.LightYellow;
            series1.MarkerColor = System.Drawing.Color.LightYellow;
            // Markers start hidden; ShowValueLabel enlarges them once the user zooms in far
            // enough.
            series1.MarkerSize = 0;
            series1.MarkerStyle = MarkerStyle.Circle;

            // Alpha 220 of 255 makes the default line slightly see-through.
            series1.Color = System.Drawing.Color.FromArgb(220, 65, 140, 240);
            series1.Name = "series1";
            // Binds the series to the chart area by name, so this string has to match chartArea1's
            // Name.
            series1.ChartArea = "chartArea1";
        }

        private void SetChartStyle()
        {
            // Background runs from a darker top to a lighter bottom, matching the gradient given
            // to the chart area.
            this.chart1.BackColor = System.Drawing.Color.FromArgb(40, 40, 40);
            this.chart1.BackSecondaryColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.chart1.BackGradientStyle = GradientStyle.TopBottom;

            SetChartAreaStyle(chartArea1);
            // Cursor and selection let the user drag across X to pick a range; the scrollbars
            // below sit inside the plot area and show when an axis is zoomed.
            this.chartArea1.CursorX.IsUserEnabled = true;
            this.chartArea1.CursorX.IsUserSelectionEnabled = true;
            this.chartArea1.CursorX.SelectionColor = System.Drawing.Color.Gray;

            this.chartArea1.AxisX.ScrollBar.Size = 16;
            this.chartArea1.AxisX.ScrollBar.IsPositionedInside = true;
            this.chartArea1.AxisX.ScrollBar.BackColor = System.Drawing.Color.Gray;
            this.chartArea1.AxisX.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            this.chartArea1.AxisX.ScrollBar.LineColor = System.Drawing.Color.Black;

            this.chartArea1.AxisY.ScrollBar.Size = 16;
            this.chartArea1.AxisY.ScrollBar.IsPositionedInside = true;
            this.chartArea1.AxisY.ScrollBar.BackColor = System.Drawing.Color.Gray;
            this.chartArea1.AxisY.ScrollBar.ButtonColor = System.Drawing.Color.LightGray;
            this.chartArea1.AxisY.ScrollBar.LineColor = System.Drawing.Color.Black;

            // InitSeries1 must run before anything touches series1; a threshold of 0 leaves
            // zoom-dependent labels off until a caller sets one.
            this.InitSeries1();
            this.AxisXViewSize2ShowValueLabel = 0;
            this.IsDetailStepLine = false;

            // Raised when the user changes the visible range of an axis by zooming or scrolling.
            this.chart1.AxisViewChanged+=chart1_AxisViewChanged;
        }

        /// <summary>
        /// Public so other chart areas can get the same look; the parameter shadows the field, so
        /// only the area passed in is styled.
        /// </summary>
        public void SetChartAreaStyle(ChartArea chartArea1)
        {
            chartArea1.AxisX.TitleForeColor = System.Drawing.Color.White;
            //设置X轴方向的标签，在绘制曲线时自动计算合适的间隔
            chartArea1.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
            chartArea1.AxisX.IsLabelAutoFit = true;

            chartArea1.AxisX.LabelStyle.ForeColor = System.Drawing.Color.White;
            chartArea1.AxisX.LabelStyle.IsEndLabelVisible = true;
            chartArea1.AxisX.LineColor = System.Drawing.Color.White;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(80,80,80); 
            chartArea1.AxisX.MajorTickMark.LineColor = System.Drawing.Color.White;
            // With no margin the X axis starts at the first point instead of leaving a gap before
            // it.
            chartArea1.AxisX.IsMarginVisible = false;

            chartArea1.AxisY.TitleForeColor = System.Drawing.Color.White;
            chartArea1.AxisY.IsLabelAutoFit = true;
            // The Y axis may start above zero, so small changes around a large value stay visible.
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.AxisY.LabelStyle.ForeColor = System.Drawing.Color.White;
            chartArea1.AxisY.LineColor = System.Drawing.Color.White;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(80, 80, 80);
            chartArea1.AxisY.MajorTickMark.LineColor = System.Drawing.Color.White;
            chartArea1.AxisY.MajorTickMark.Size = 0.5f;

            chartArea1.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            chartArea1.BackSecondaryColor = System.Drawing.Color.FromArgb(45, 45, 45);
            chartArea1.BackGradientStyle = GradientStyle.TopBottom;
            chartArea1.BorderColor = System.Drawing.Color.Silver;
            chartArea1.BorderDashStyle = ChartDashStyle.Solid;
            // Automatic layout is the default; a caller can still set Position values afterwards,
            // as the realtime control does.
            chartArea1.InnerPlotPosition.Auto = true;
            chartArea1.Position.Auto = true;
        }

        private void chart1_AxisViewChanged(object sender, ViewEventArgs e)
        {
            // Y-axis view changes are ignored, and a threshold of 0 turns the whole feature off.
            if (e.Axis == chartArea1.AxisY || AxisXViewSize2ShowValueLabel == 0)
                return;

            double startPos = e.NewPosition;
            double size = e.NewSize;

            // Scrolling moves by at least one major-grid step, in the grid's interval type.
            chartArea1.AxisX.ScaleView.SmallScrollMinSize = chartArea1.AxisX.MajorGrid.Interval;
            chartArea1.AxisX.ScaleView.SmallScrollMinSizeType = chartArea1.AxisX.MajorGrid.IntervalType;

            // For example, with a threshold of 60 a new view size of 40 shows labels and markers,
            // while widening to 80 hides them and returns to FastLine.
            if (size <= AxisXViewSize2ShowValueLabel)
            {
                //size是坐标轴显示的长度，单位与X坐标轴点的记录对应
                ShowValueLabel();
            }
            else
            {
                HideValueLabel();
            }
        }

        public void SetChartAxisYMinMaxValue(double ValueMin, double ValueMax)
        {
            // An inverted range leaves both Y limits as they were.
            if (ValueMin > ValueMax) return;

            // Each side gets 10 % of the span, rounded to three decimals. With 20 and 30 this
            // gives 19 and 31, and because their span of 12 is at least 5 both are rounded outward
            // to whole numbers; with 1.2 and 1.5 the result 1.17 to 1.53 is kept as is.
            double axisYMax = Math.Round(ValueMax + (ValueMax - ValueMin) * 0.1, 3);
            double axisYMin = Math.Round(ValueMin - (ValueMax - ValueMin) * 0.1, 3);

            if (axisYMax > axisYMin)
            {
                AxisYMaximum = Math.Abs(axisYMax - axisYMin) >= 5 ? Math.Ceiling(axisYMax) : axisYMax;
                AxisYMinimum = Math.Abs(axisYMax - axisYMin) >= 5 ? Math.Floor(axisYMin) : axisYMin;
            }
            else
            {
                // Reached when the data is flat, e.g. every value 5: padding is zero, so a fixed
                // band of 10 each way gives -5 to 15.
                AxisYMaximum = Math.Round(ValueMax + 10, 0);
                AxisYMinimum = Math.Round(ValueMin - 10, 0);
            }
        }

        public void ShowValueLabel()
        {
            if (IsDetailStepLine)
                series1.ChartType = SeriesChartType.StepLine;
            else
                series1.ChartType = SeriesChartType.Line;

            // A Line or StepLine type is chosen above because FastLine does not draw per-point
            // labels or markers.
            series1.IsValueShownAsLabel = true;
            series1.MarkerSize = 5;
        }

        public void HideValueLabel()
        {
            // FastLine draws faster for wide views and overrides any type set through
            // IsFastLineOfSeries1ChartType or ShowValueLabel.
            series1.ChartType = SeriesChartType.FastLine;
            series1.IsValueShownAsLabel = false;
            series1.MarkerSize = 0;
        }

        public void Dispose()
        {
            // Disposes the Windows Forms host element; GWRealtimeCurveUC calls this from its own
            // Dispose.
            WfHost.Dispose();
        } 

        private void SaveImage_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms dialog, since the result is compared with DialogResult.OK.
            var op = new SaveFileDialog();
            op.Filter = @"Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg|EMF (*.emf)|*.emf|PNG (*.png)|*.png|SVG (*.svg)|*.svg|GIF (*.gif)|*.gif|TIFF (*.tif)|*.tif";
            // FilterIndex counts from 1, so 2 preselects JPEG.
            op.FilterIndex = 2;
            op.RestoreDirectory = true;

            if (op.ShowDialog() == DialogResult.OK)
            {
                // The format follows the file name's ending, compared case-sensitively; any ending
                // not tested below keeps this Bmp default.
                var imgf = ChartImageFormat.Bmp;
                if (op.FileName.EndsWith("bmp"))
                {
                    imgf = ChartImageFormat.Bmp;
                }
                else if (op.FileName.EndsWith("jpg"))
                {
                    imgf = ChartImageFormat.Jpeg;
                }
                else if (op.FileName.EndsWith("emf"))
                {
                    imgf = ChartImageFormat.Emf;
                }
                else if (op.FileName.EndsWith("gif"))
                {
                    imgf = ChartImageFormat.Gif;
                }
                else if (op.FileName.EndsWith("png"))
                {
                    imgf = ChartImageFormat.Png;
                }
                else if (op.FileName.EndsWith("tif"))
                {
                    imgf = ChartImageFormat.Tiff;
                }
                chart1.SaveImage(op.FileName, imgf);
                System.Windows.MessageBox.Show(ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.MSChart.CurveImageSaved"));
            }
        }

        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            // The image goes through a memory stream so a Bitmap can be handed to the clipboard
            // without a temporary file. The clipboard copies it at once, while the stream is open.
            using (var tempStream = new MemoryStream())
            {
                chart1.SaveImage(tempStream, System.Drawing.Imaging.ImageFormat.Bmp);
                using (var bitmap = new Bitmap(tempStream))
                {
                    // Passing true asks the clipboard to keep the image after the application
                    // exits.
                    System.Windows.Clipboard.SetDataObject(bitmap, true);
                }
                System.Windows.MessageBox.Show(ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.MSChart.CurveImageCopyed"));
            }
        }
    }
}
