/*
 * A page with two tabs for one YC point: a realtime chart and, when the point has history, a
 * GWHistoryCurveUC. The constructor parses "equipNo,ycNo", looks the point up in
 * Proxy_DataCenter.EqpItemDict, sets the header and builds both tabs; Dispose releases both
 * charts.
 */
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using AlarmCenter.GWWpfCustomControlLibrary;
using ICSharpCode.Core;
using Microsoft.Win32.SafeHandles;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// GWPageCurveScan.xaml 的交互逻辑
    /// </summary>
    public partial class GWPageCurveScan : GWPageContentControl
    {
        private int EquipNo;
        private int YcpNo;
        private string EquipName;
        private string YcpName;
        private string YcpUnit;
        private myProxy_YCItem YcpItem;

        public GWPageCurveScan(string title, string eqpno_ycno)
        {
            InitializeComponent();

            CurveScanResourcesLocalization();

            // "3,12" gives EquipNo 3 and YcpNo 12; any other shape leaves the header unset and
            // neither chart configured.
            string[] parts = eqpno_ycno.Split(new char[1] { ',' });

            if (parts.Length == 2 && int.TryParse(parts[0], out EquipNo) && int.TryParse(parts[1], out YcpNo))
            {
                YcpItem = Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict[YcpNo];
                YcpName = YcpItem.m_YCNm;
                EquipName = Proxy_DataCenter.EqpItemDict[EquipNo].EquipItem.m_EquipNm;
                YcpUnit = YcpItem.m_Unit;

                // A blank title gives a header of the form "equipment name：point name", using a
                // full-width colon.
                if (string.IsNullOrWhiteSpace(title))
                {
                    this.HeaderText = EquipName + "：" + YcpName;
                }
                else
                {
                    this.HeaderText = title;
                }

                CreateRealtimeCurve();
                CreateHistoryCurve();
            }
        }

        private void CurveScanResourcesLocalization()
        {
            tabRCurve.Header = ResourceService.GetString("AlarmCenter.addin.CurveScan.RealtimeCurve");
            tabHCurve.Header = ResourceService.GetString("AlarmCenter.addin.CurveScan.HistoryCurve");
        }

        public override void Dispose()
        {
            this.realtimeChart.Dispose();
            if (historyChart != null)
            {
                historyChart.Dispose();
            }
        }

        #region 实时曲线 realtime
        private void CreateRealtimeCurve()
        {
            string FileName = "AlarmCenter.Gui.OptionPanels.CurveOptions";
            // Settings come from this property set; when they are missing, the defaults are 60 for
            // the curve length and 1 for the refresh interval.
            Properties properties = PropertyService.Get(FileName, new Properties());

            realtimeChart.RealCurveLenth = properties.Get<int>("Real_CurveLenth", 60);
            realtimeChart.RealCurveInterval = properties.Get<int>("Real_FrashTime", 1);

            realtimeChart.EquipNo = EquipNo;
            realtimeChart.YcpNo = YcpNo;
        }
        #endregion

        #region 历史曲线 history
        /// <summary>
        /// Stays null when the point has no history, which is why Dispose checks it.
        /// </summary>
        GWHistoryCurveUC historyChart;

        private void CreateHistoryCurve()
        {
            if (Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict[YcpNo].m_bHasHistoryCcurve)
            {
                historyChart = new GWHistoryCurveUC();
                // Each assignment triggers the control's change callback; the second one completes
                // the pair and configures the chart.
                historyChart.EquipNo = EquipNo;
                historyChart.YcpNo = YcpNo;
                this.tabHCurve.Content = historyChart;
                this.tabHCurve.Visibility = Visibility.Visible;
            }
            else
            {
                this.tabHCurve.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
