/*
 * Plots one measuring point's live value as a scrolling curve on an embedded MSChartUC. EquipNo
 * and YcpNo select the point from Proxy_DataCenter.EqpItemDict, and setting either one reruns
 * InitRealtimeCurve, which looks the item up, styles the chart and clears old points. On the first
 * Loaded event the window size is fixed and a Windows Forms timer starts. Each tick appends the
 * current value and time to two parallel lists and to the chart series, drops the oldest point
 * once the window is full, and rescales both axes. The owner must call Dispose to release the
 * timer and the chart.
 */
namespace AlarmCenter.GWUserControlLibrary
{
    using AlarmCenter.DataCenter;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using ICSharpCode.Core;

    /// <summary>
    /// GWRealtimeCurveUC.xaml 的交互逻辑
    /// </summary>
    public partial class GWRealtimeCurveUC : System.Windows.Controls.UserControl
    {
        public GWRealtimeCurveUC()
        {
            InitializeComponent();
            // Runs while EquipNo and YcpNo still hold their defaults of -1; the lookup is repeated
            // whenever either property changes.
            InitRealtimeCurve();

            this.Loaded += GWRealtimeCurveUC_Loaded; 
        }

        /// <summary>
        /// The owner has to call this itself; releasing the timer first means no further tick draws
        /// on the chart being disposed next.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
            }

            if (RtChart != null)
            {
                this.RtChart.Dispose();
            }
        }

        /// <summary>
        /// Loaded can fire again each time the control is re-added to the visual tree; this flag
        /// lets the setup run once, so StartCurve creates a single timer.
        /// </summary>
        private bool isStarted = false;
        private void GWRealtimeCurveUC_Loaded(object sender, RoutedEventArgs e)
        {
            if (isStarted) return;
            isStarted = true;
            
            // A zero in either value makes both fall back to a 1-second step over 300 seconds, a
            // window of 300 points; a configured pair such as 2 and 300 is kept.
            if (RealCurveInterval == 0 || RealCurveLenth == 0)
            {
                //如果没有配置实时曲线显示时长，采用默认值
                RealCurveInterval = 1; //1秒
                RealCurveLenth = 300; //300秒
            }

            //记录实时曲线最大点记录数
            RealCurveMaxPointsLength = RealCurveLenth / RealCurveInterval; //得到最大的点记录数 例如：300/2=150
            // Integer division, so a length not divisible by the interval rounds down, e.g. 5 and
            // 12 give 2 points. The lists only exist from here on, which is why ClearCurvePoints
            // tests for null when called earlier.
            lstRealValue = new List<double>(RealCurveMaxPointsLength);
            lstRealTimestamp = new List<double>(RealCurveMaxPointsLength);

            //开启实时曲线绘制
            StartCurve();
        }

        string EquipName = "";
        string YcpName = "";
        string YcpUnit = "";

        /// <summary>
        /// Live item for the chosen point; null when no match is found, which makes every tick
        /// return without drawing.
        /// </summary>
        myProxy_YCItem YcpItem = null;

        /// <summary>
        ///     初始化实时曲线显示
        /// </summary>
        private void InitRealtimeCurve()
        {
            // In the designer or without a working data proxy nothing is looked up, and YcpItem
            // keeps whatever value it had.
            if (DesignerProperties.GetIsInDesignMode(this) || !DataCenter.ProxyIsOk)
            {
                return;
            }

            // Without a matching device and measuring point, YcpItem is cleared and every tick
            // returns early, so nothing more is drawn.
            YcpItem = null;
            if (!Proxy_DataCenter.EqpItemDict.Keys.Contains(EquipNo) || !Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict.Keys.Contains(YcpNo)) return;

            YcpItem = Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict[YcpNo];
            EquipName = Proxy_DataCenter.EqpItemDict[EquipNo].EquipItem.m_EquipNm;

            YcpName = YcpItem.m_YCNm;
            // The unit is read once here and reused by the axis title and by every tick's point
            // label.
            YcpUnit = YcpItem.m_Unit;

            //start设置实时chart对象的属性
            SetRealtimeChartProperties();
            //清除实时曲线已显示的点记录
            ClearCurvePoints();
        }

        /// <summary>
        ///     设置实时chart对象的属性
        /// </summary>
        private void SetRealtimeChartProperties()
        {
            RtChart.AxisYTitle = ResourceService.GetString("AlarmCenter.addin.CurveScan.Unit") +YcpUnit;
            RtChart.AxisXLabelStyleFormat = "mm:ss";
            RtChart.AxisYLabelStyleFormat = "0.###";
            // Line rather than FastLine, because each tick gives the newest point its own label
            // and marker, which FastLine does not draw.
            RtChart.IsFastLineOfSeries1ChartType = false;
            // False selects DateTime X values, so the OLE Automation dates added each tick are
            // shown through the mm:ss label format.
            RtChart.IsDoubleOfSeries1XValueType = false;
            // MSChartUC turns cursor and range selection on by default; they are switched off for
            // the live view.
            RtChart.CursorXIsUserEnabled = false;
            RtChart.CursorXIsUserSelectionEnabled = false;
            RtChart.SetSeries1Color(System.Windows.Media.Colors.Lime.A, System.Windows.Media.Colors.Lime.R, System.Windows.Media.Colors.Lime.G, System.Windows.Media.Colors.Lime.B);

            // The numbers are percentages of the chart's size: the plot area fills 99 % both ways,
            // starting 1 % below the top.
            RtChart.chartArea1.Position.X = 0;
            RtChart.chartArea1.Position.Y = 1;
            RtChart.chartArea1.Position.Width = 99;
            RtChart.chartArea1.Position.Height = 99;
        }
        
        /// <summary>
        ///     清除实时曲线已显示的点记录
        /// </summary>
        private void ClearCurvePoints()
        {
            //清除内存
            if (lstRealValue != null)
            {
                // Both lists are created together in the Loaded handler, so testing one covers the
                // other.
                lstRealTimestamp.Clear();
                lstRealValue.Clear();
            }

            //清除实时曲线已显示的点记录
            RtChart.ClearSeries1Points();
        }

        /// <summary>
        ///     实时读取变量采集DB中变量的值，并定时在实时chart控件中绘制
        /// </summary>
        private void StartCurve()
        {
            timer = new Timer();
            // Interval is in milliseconds and is read only here, so changing RealCurveInterval
            // later does not change the tick rate.
            timer.Interval = RealCurveInterval * 1000; //定时器定时段正好等于变量采样的时间间隔
            // This Windows Forms timer raises Tick on the UI thread, which lets the handler touch
            // the chart directly.
            timer.Tick += AddRealtimeSeriesPoint;
            timer.Start();
        }

        /// <summary>
        ///     将绘制的点记录添加到图表控件的序列中
        /// </summary>
        private void AddRealtimeSeriesPoint(object sender, EventArgs e)
        {
            if ( DesignerProperties.GetIsInDesignMode(this) || !DataCenter.ProxyIsOk || YcpItem == null)
            {
                return;
            }

            //读取后台采集曲线数据表中新采集的点
            double YValue;
            try
            {
                // A value that cannot be converted, for example non-numeric text, is plotted as 0
                // instead of ending the handler with an exception.
                YValue = Convert.ToDouble(YcpItem.m_YCValue);
            }
            catch (SystemException)
            {
                YValue = 0;
            }

            bool bAlarm = YcpItem.m_IsAlarm;
            
            // Once the window holds RealCurveMaxPointsLength points, the oldest is dropped from
            // both lists and from the series at index 0, keeping all three aligned index for
            // index; with 300 points the 301st tick removes the first before adding.
            if (lstRealValue.Count == RealCurveMaxPointsLength)
            {
                lstRealValue.RemoveAt(0); //移除第1个点,保证之后的Add会将点添加至末尾(倒数第1)
                lstRealTimestamp.RemoveAt(0);
                RtChart.RemoveSeries1Point(0);
            }

            //向输出序列中添加点记录
            lstRealValue.Add(YValue);
            // Stored as an OLE Automation date, days as a double, so it can go straight to the
            // DateTime X axis.
            lstRealTimestamp.Add(DateTime.Now.ToOADate());

            RtChart.AddSeries1XYPoint(lstRealTimestamp.Last(), lstRealValue.Last());

            //控制显示最近的点记录
            double maxValue = lstRealValue.Max(); //最大值
            // Max and Min rescan the whole window on every tick; SetChartAxisYMinMaxValue then
            // pads this range.
            double minValue = lstRealValue.Min(); //最小值

            //设置纵坐标刻度
            RtChart.SetChartAxisYMinMaxValue(minValue, maxValue);

            //横坐标及标签
            RtChart.AxisXMinimum = lstRealTimestamp[0];
            // The X range starts at the oldest point and spans 110 % of RealCurveLenth, so with
            // 300 seconds the axis covers 330 seconds. RealCurveLenth is reread each tick, while
            // the point count was fixed on load.
            RtChart.AxisXMaximum = DateTime.FromOADate(lstRealTimestamp[0]).AddSeconds(RealCurveLenth * 1.1).ToOADate(); //加0.1预留比例

            //设置chart点的样式
            var strPointLabel = "        #VALY{0.###} " + YcpUnit;

            // Must run after AddSeries1XYPoint, because it styles whichever point is currently
            // last; #VALY{0.###} is the chart keyword for that point's Y value with up to three
            // decimals.
            SetRealtimeCurveLastPointStyle(strPointLabel,bAlarm);
        }

        /// <summary>
        /// 设置实时曲线最后一个点的样式
        /// </summary>
        /// <param name="pointLabel">最后一个点的标签</param>
        /// <param name="bAlarm">遥测报警状态</param>
        private void SetRealtimeCurveLastPointStyle(string pointLabel,bool bAlarm)
        {
            // Only the newest point carries a label: red with a small circle while the item is in
            // alarm, lime with no marker otherwise.
            DataPoint point = RtChart.Series1.Points.Last();
            point.Label = pointLabel;
            point.LabelForeColor = bAlarm ? System.Drawing.Color.Red : System.Drawing.Color.Lime;
            point.MarkerSize = bAlarm ? 3 : 0;
            point.MarkerColor = bAlarm ? System.Drawing.Color.Red : System.Drawing.Color.Lime;
            point.MarkerStyle = MarkerStyle.Circle;

            if (RtChart.Series1.Points.Count >= 2)
            {
                DataPoint point1 = RtChart.Series1.Points[RtChart.Series1.Points.Count - 2];
                // Only the previous point's label is removed; its marker stays, so points drawn
                // during an alarm keep their red circles as the curve moves on.
                point1.Label = null; //设置不再显示倒数第2个点的标签
            }

        }

        /// <summary>
        ///     实时曲线定时器
        /// </summary>
        private Timer timer;


        /// <summary>
        ///     实时曲线Y值序列
        /// </summary>
        private List<double> lstRealValue;
        /// <summary>
        ///     实时曲线X值(时间轴)序列
        /// </summary>
        private List<double>  lstRealTimestamp;

        /// <summary>
        ///     设备号
        /// </summary>
        public static readonly DependencyProperty EquipNoProperty =
            DependencyProperty.Register("EquipNo", typeof (int), typeof (GWRealtimeCurveUC),
                new PropertyMetadata(-1, OnEquipNoPropertyChanged));

        /// <summary>
        ///     遥测号
        /// </summary>
        public static readonly DependencyProperty YcpNoProperty =
            DependencyProperty.Register("YcpNo", typeof (int), typeof (GWRealtimeCurveUC),
                new PropertyMetadata(-1, OnYcpNoPropertyChanged));

        /// <summary>
        ///     记录实时曲线最大点记录数
        /// </summary>
        private int RealCurveMaxPointsLength;

        /// <summary>
        /// The change callbacks below rerun InitRealtimeCurve; WPF calls them only when the value
        /// actually changes, so assigning the same number again does not reset the chart.
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("设备号")]
        public int EquipNo
        {
            get { return (int) GetValue(EquipNoProperty); }
            set { SetValue(EquipNoProperty, value); }
        }

        private static void OnEquipNoPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            var GWRealtimeCurveUC_instance = sender as GWRealtimeCurveUC;
            if (GWRealtimeCurveUC_instance == null) return;

            GWRealtimeCurveUC_instance.InitRealtimeCurve();
        }
        [Description("遥测号")]
        [Category("AlarmCenter Properties")]
        public int YcpNo
        {
            get { return (int) GetValue(YcpNoProperty); }
            set { SetValue(YcpNoProperty, value); }
        }

        private static void OnYcpNoPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            var GWRealtimeCurveUC_instance = sender as GWRealtimeCurveUC;
            if (GWRealtimeCurveUC_instance == null) return;

            GWRealtimeCurveUC_instance.InitRealtimeCurve();
        }

        [Description("曲线标题")]
        [Category("AlarmCenter Properties")]
        public string ChartTitle
        {
            get
            {
                return this.RtChart.ChartTitle;
            }
            set
            {
                // Null or empty values are ignored, so the title cannot be cleared through this
                // property.
                if (!string.IsNullOrEmpty(value))
                {
                    this.RtChart.ChartTitle = value;
                }
            }
        }

        /// <summary>
        /// Read on first load only; a zero here or in RealCurveLenth makes the Loaded handler use 1
        /// and 300.
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("实时曲线每个点间隔的时长，单位秒")]
        public int RealCurveInterval { get; set; }

        /// <summary>
        /// Used both for the point count on load and for the X-axis span on every tick.
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("显示实时曲线的总时长，单位秒")]
        public int RealCurveLenth { get; set; }

        /// <summary>
        /// Hands callers the inner chart so they can style it beyond what this control sets.
        /// </summary>
        public MSChartUC MsChart
        {
            get { return this.RtChart; }
        }
    }
}
