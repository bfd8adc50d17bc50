/*
 * Shows the stored history curve of one YC point, chosen by the EquipNo and YcpNo dependency
 * properties. Changing either property revalidates the pair against Proxy_DataCenter.EqpItemDict
 * and enables or disables the whole control. The Query button reads a date range from bdDays, has
 * LoadHistoryCurveData fetch and decode one day file per date from DataCenter.proxy into chart
 * points, and passes them to AddCurveDataInHistoryChart to draw on HsChart. The two chart helpers
 * are static and take everything as arguments, so other code can use them with its own chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using ICSharpCode.Core;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// GWHistoryCurveUC.xaml 的交互逻辑
    /// </summary>
    public partial class GWHistoryCurveUC : UserControl
    {
        /// <summary>
        /// The default -1 marks "not set"; InitHistoryCurve returns early while either number is
        /// -1, so the two properties may be set in either order and the control is configured once
        /// both are valid.
        /// </summary>
        public static readonly DependencyProperty EquipNoProperty =
            DependencyProperty.Register("EquipNo", typeof(int), typeof(GWHistoryCurveUC),
            new PropertyMetadata(-1, new PropertyChangedCallback(OnEquipNoPropertyChanged)));

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting the same number again
        /// does not rerun the lookup.
        /// </summary>
        private static void OnEquipNoPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWHistoryCurveUC obj = sender as GWHistoryCurveUC;
            if (obj != null)
            {
                obj.InitHistoryCurve();
            }
        }

        [Category("AlarmCenter Properties")]
        [Description("设备号")]
        public int EquipNo
        {
            get { return (int)GetValue(EquipNoProperty); }
            set { SetValue(EquipNoProperty, value); }
        }

        public static readonly DependencyProperty YcpNoProperty =
            DependencyProperty.Register("YcpNo", typeof(int), typeof(GWHistoryCurveUC),
            new PropertyMetadata(-1, new PropertyChangedCallback(OnYcpNoPropertyChanged)));

        private static void OnYcpNoPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWHistoryCurveUC obj = sender as GWHistoryCurveUC;
            if (obj != null)
            {
                obj.InitHistoryCurve();
            }
        }

        [Category("AlarmCenter Properties")]
        [Description("遥测号")]
        public int YcpNo
        {
            get { return (int)GetValue(YcpNoProperty); }
            set { SetValue(YcpNoProperty, value); }
        }

        private string EquipName;
        private string YcpName;

        /// <summary>
        /// A plain CLR wrapper over HsChart.ChartTitle, so it is not a dependency property and
        /// cannot be a binding target.
        /// </summary>
        [Description("曲线标题")]
        [Category("AlarmCenter Properties")]
        public string ChartTitle { get => HsChart.ChartTitle; set => HsChart.ChartTitle = value; }

        private string YcpUnit;

        private AlarmCenter.DataCenter.myProxy_YCItem YcpItem;

        public MSChartUC MsChart
        {
            get { return HsChart; }
        }

        public GWHistoryCurveUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control does not implement IDisposable, so owners call this directly, as
        /// GWPageCurveScan does.
        /// </summary>
        public void Dispose()
        {
            this.HsChart.Dispose();
        }

        // 设置请求条件和曲线属性
        private void InitHistoryCurve()
        {
            // In the designer, while the proxy is down, or while a number is still -1, IsEnabled
            // is left as it is.
            if (DesignerProperties.GetIsInDesignMode(this) ||
                !DataCenter.DataCenter.ProxyIsOk || EquipNo == -1 || YcpNo == -1) return;

            // Both levels are checked before indexing, so an unknown equipment or point goes to
            // the logging branch instead of throwing.
            if (Proxy_DataCenter.EqpItemDict.Keys.Contains(EquipNo) && Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict.Keys.Contains(YcpNo))
            {
                if (Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict[YcpNo].m_bHasHistoryCcurve)
                {
                    YcpItem = Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict[YcpNo];
                    EquipName = Proxy_DataCenter.EqpItemDict[EquipNo].EquipItem.m_EquipNm;
                    YcpName = YcpItem.m_YCNm;
                    YcpUnit = YcpItem.m_Unit;
                    // The Y axis title is the localized unit label followed by the point's unit
                    // text.
                    HsChart.AxisYTitle = ResourceService.GetString("AlarmCenter.addin.CurveScan.Unit") + YcpUnit;

                    btnQuery.Content = ResourceService.GetString("AlarmCenter.UI.Button.Query");
                    this.IsEnabled = true;
                }
                else
                {
                    // An unknown point or a point without history disables the whole control, until
                    // a valid pair is set, and writes a log entry instead of throwing.
                    this.IsEnabled = false;
                    string ex1 = string.Format("设备{0}遥测点{1}无历史曲线记录。", EquipNo, YcpNo);
                    DataCenter.DataCenter.WriteLogFile(ex1);
                }
            }
            else
            {
                this.IsEnabled = false;
                string ex2 = string.Format("数据库中不存在设备号为{0}遥测点为{1}的遥测点。", EquipNo, YcpNo);
                DataCenter.DataCenter.WriteLogFile(ex2);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // A null range leaves the chart as it was.
            DateTime[] bdDay = bdDays.GetBeginEndDays();

            if (bdDay != null)
            {
                DateTime bDay = bdDay[0];
                DateTime eDay = bdDay[1];

                List<mySeriesPoint> pointList = LoadHistoryCurveData(bDay, eDay, 1, EquipNo, YcpNo);

                AddCurveDataInHistoryChart(HsChart, pointList);

                if (pointList != null)
                {
                    // Cleared only after the chart has been filled from the list.
                    pointList.Clear();
                }
            }
        }

        #region static functions
        /// <summary>
        /// Returns null when the proxy is down or the begin time is after the end time; otherwise
        /// returns a list, possibly empty. Days are compared by date only, so 1 Mar 23:00 to 2 Mar
        /// 01:00 fetches two day files and every point in both, regardless of time of day.
        /// </summary>
        public static List<mySeriesPoint> LoadHistoryCurveData(DateTime BgnT, DateTime EndT, int stano, int eqpno, int ycpno)
        {
            if (!DataCenter.DataCenter.ProxyIsOk || BgnT > EndT)
                return null;

            List<byte> byteList = new List<byte>(131072);
            List<mySeriesPoint> historyPointList = new List<mySeriesPoint>(131072);
            mySeriesPoint lastPoint = new mySeriesPoint();
            // Counts decoded records across all days and is never reset per day, which the checks
            // on 1 and greater than 0 below depend on.
            int decodedCount = 0;

            while (BgnT.Date <= EndT.Date)
            {
                DateTime pointTime = new DateTime();
                float val = 0;
                byteList.Clear();

                // Midnight of the current day; each header adds its own time offset to this and
                // resets it afterwards.
                DateTime filedate = new DateTime(BgnT.Year, BgnT.Month, BgnT.Day, 0, 0, 0);

                // A null result is handled as an empty day.
                byte[] vs = DataCenter.DataCenter.proxy.GetCurveData(filedate, eqpno, ycpno);

                if (vs != null) byteList.AddRange(vs);

                byte[] bBuff = byteList.ToArray();

                // Advanced before decoding; bBuff already holds this day's bytes, so the loop
                // condition sees the next day.
                BgnT = BgnT.AddDays(1);

                bool headerSeen = false;

                int i = 0;

                // Each day file is a run of records: 0xFE or 0xFF starts an 8-byte header (marker,
                // hour, minute, second, then a 4-byte float read with BitConverter in machine byte
                // order); any other byte after a header starts a 2-byte delta record.
                while (i < bBuff.GetLength(0))
                {
                    // While exactly one record has been decoded, an 8-byte block starting 0xFF
                    // 0x17 is skipped without adding a point.
                    if (decodedCount == 1)
                    {
                        if (bBuff[i] == 0xff && bBuff[i + 1] == 0x17)
                        {
                            i += 8;
                            continue;
                        }
                    }

                    // A 0xFE header starts a new run: if anything was decoded before, a NaN point
                    // of type 1 is added at the last point's time, then a NaN point of type 0 and
                    // the real value, both at the header time.
                    if (bBuff[i] == 0xfe)
                    {
                        headerSeen = true;

                        if (decodedCount > 0)
                        {
                            mySeriesPoint spRunEnd = new mySeriesPoint();
                            spRunEnd.datetime = lastPoint.datetime;
                            spRunEnd.SeriesPointType = 1;
                            spRunEnd.value = float.NaN;

                            historyPointList.Add(spRunEnd);
                        }

                        // Bytes FE 0D 1E 05 give midnight plus 13 h 30 min 5 s, so this header's
                        // time is 13:30:05.
                        filedate = filedate.AddHours(bBuff[i + 1]);
                        filedate = filedate.AddMinutes(bBuff[i + 2]);
                        filedate = filedate.AddSeconds(bBuff[i + 3]);

                        pointTime = filedate;

                        byte[] bytes = new byte[4] { bBuff[i + 4], bBuff[i + 5], bBuff[i + 6], bBuff[i + 7] };

                        mySeriesPoint sp = new mySeriesPoint();
                        sp.SeriesPointType = 0;
                        // Stored as an OLE Automation date, a double counting days.
                        sp.datetime = filedate.ToOADate();
                        sp.value = BitConverter.ToSingle(bytes, 0);

                        val = sp.value;

                        mySeriesPoint spbreak = new mySeriesPoint();
                        spbreak.SeriesPointType = 0;
                        spbreak.datetime = sp.datetime;
                        spbreak.value = float.NaN;

                        historyPointList.Add(spbreak);
                        historyPointList.Add(sp);

                        lastPoint = sp;

                        i += 8;

                        // Reset to midnight so the next header's offsets count from the start of
                        // the day, not from this header; pointTime keeps this time for the delta
                        // records.
                        filedate = filedate.Date;

                        decodedCount++;
                        continue;
                    }

                    // A 0xFF header has the same 8-byte layout as 0xFE, but it continues the
                    // current run, so no NaN points are added and its type is 1.
                    if (bBuff[i] == 0xff)
                    {
                        headerSeen = true;

                        filedate = filedate.AddHours(bBuff[i + 1]);
                        filedate = filedate.AddMinutes(bBuff[i + 2]);
                        filedate = filedate.AddSeconds(bBuff[i + 3]);

                        pointTime = filedate;

                        byte[] bytes = new byte[4] { bBuff[i + 4], bBuff[i + 5], bBuff[i + 6], bBuff[i + 7] };

                        mySeriesPoint sp = new mySeriesPoint();
                        sp.SeriesPointType = 1;
                        sp.datetime = filedate.ToOADate();
                        sp.value = BitConverter.ToSingle(bytes, 0);

                        val = sp.value;

                        historyPointList.Add(sp);

                        i += 8;

                        filedate = filedate.Date;

                        lastPoint = sp;

                        decodedCount++;
                        continue;
                    }

                    // Bytes before the first header of each day's file cannot be decoded and are
                    // skipped one at a time. headerSeen is reset for every day.
                    if (headerSeen == false)
                    {
                        i += 1;
                        continue;
                    }

                    // A delta record's first byte is the number of seconds since the previous
                    // point, and its second byte is a change in tenths: below 128 it is added,
                    // from 128 up (byte minus 0x80) it is subtracted. From 20.0, bytes 05 83 give
                    // a point 5 s later at 20.0 − 0.3 = 19.7, and 05 0C give 20.0 + 1.2 = 21.2.
                    mySeriesPoint sp1 = new mySeriesPoint();
                    sp1.SeriesPointType = 1;
                    pointTime = pointTime.AddSeconds(bBuff[i]);
                    sp1.datetime = pointTime.ToOADate();

                    if (bBuff[i + 1] < 128)
                    {
                        sp1.value = val + (float)bBuff[i + 1] / 10;
                    }
                    else
                    {
                        sp1.value = val - (float)(bBuff[i + 1] - 0x80) / 10;
                    }

                    // Each delta builds on the previous value, so values chain until the next
                    // header resets val.
                    val = sp1.value;

                    historyPointList.Add(sp1);

                    i += 2;

                    lastPoint = sp1;

                    decodedCount++;
                }
            }

            byteList.Clear();

            return historyPointList;
        }

        private static void SetHistoryChartProperties(MSChartUC historyChart)
        {
            historyChart.IsDoubleOfSeries1XValueType = false;

            historyChart.AxisXLabelStyleFormat = "HH:mm:ss\nyyyy-MM-dd";
            historyChart.AxisYLabelStyleFormat = "0.###";


            historyChart.CursorXIsUserEnabled = true;
            historyChart.CursorXIsUserSelectionEnabled = true;
            // One second expressed in OLE Automation days, 1 / 86400.
            historyChart.CursorXInterval = 1.0 / (24 * 60 * 60);

            historyChart.IsFastLineOfSeries1ChartType = true;
            historyChart.Series1Label = "#VALY{0.###}";
            historyChart.Series1LabelToolTip = "#VALX{yyyy-MM-dd HH:mm:ss}";
            // Ten minutes in days, 10 / 1440.
            historyChart.AxisXViewSize2ShowValueLabel = 10.0 / (24 * 60);
            historyChart.IsDetailStepLine = false;

            historyChart.chartArea1.Position.X = 0;
            historyChart.chartArea1.Position.Y = 1;
            historyChart.chartArea1.Position.Width = 99;
            historyChart.chartArea1.Position.Height = 99;
        }

        /// <summary>
        /// Re-initializes series 1 and reapplies all chart properties before adding points, so each
        /// call replaces the previous curve.
        /// </summary>
        public static void AddCurveDataInHistoryChart(MSChartUC historyChart, List<AlarmCenter.Core.mySeriesPoint> HistoryPointList)
        {
            historyChart.InitSeries1();

            SetHistoryChartProperties(historyChart);
            historyChart.AxisXScaleViewSize = double.NaN;

            historyChart.HideValueLabel();

            if (HistoryPointList != null)
            {
                // NaN values fail every comparison, so NaN points never change the minimum or
                // maximum; with an empty list the limits passed on are float.MaxValue and
                // float.MinValue as they stand.
                float minval = float.MaxValue;
                float maxval = float.MinValue;

                foreach (mySeriesPoint msp in HistoryPointList)
                {
                    historyChart.AddSeries1XYPoint(msp.datetime, msp.value);

                    if (maxval < msp.value)
                    {
                        maxval = msp.value;
                    }
                    if (minval > msp.value)
                    {
                        minval = msp.value;
                    }
                }

                historyChart.SetChartAxisYMinMaxValue(minval, maxval);
            }
        }
        #endregion
    }
}
