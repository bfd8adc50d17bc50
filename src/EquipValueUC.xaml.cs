/*
 * A WPF user control shows a set of equipment on three tabbed grids: Ycp items, Yxp items and
 * setpoint rows. Each change of CeDianConfig goes through the property callback into
 * ResetCeDianItems. That method parses the string with GWUserLibCommon.GetDicOfCeDianConfig, picks
 * items from Proxy_DataCenter.EqpItemDict, and reads SetParm rows through the database proxy. It
 * then shows, hides and selects tabs by what each list holds. The click handlers read the clicked
 * row's DataContext or Tag and open a curve view, a SetWindow, a related picture view or a
 * GWZiChanWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using AlarmCenter.GWWpfCustomControlLibrary;
using AlarmCenter.DataCenter;
using System.Data;
using System.ComponentModel;
using AlarmCenter.GWUserControlLibrary.EquipValue;
using ICSharpCode.Core;
using AlarmCenter.GWWPFControls;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// EquipValueUC.xaml 的交互逻辑
    /// </summary>
    public partial class EquipValueUC : GWUserContentControl

    {

        /// <summary>
        /// Resolved through ResourceService when the class is initialised, so it keeps the language
        /// active at that moment.
        /// </summary>
        public static string sSetValue = ResourceService.GetString("AlarmCenter.addin.EquipValue.SetValue");

        /// <summary>
        /// WPF calls this only when the value really changes, so the empty default and setting the
        /// same string twice trigger no rebuild.
        /// </summary>
        private static void OnCeDianConfigPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            EquipValueUC item = sender as EquipValueUC;
            if (item != null)
            {
                item.ResetCeDianItems(item.CeDianConfig);
            }
        }

        /// <summary>
        /// Registered with an empty-string default, which fires no callback, so the grids stay
        /// empty until a config is assigned.
        /// </summary>
        private static readonly DependencyProperty CeDianConfigProperty = DependencyProperty.Register(
           "CeDianConfig", typeof(string), typeof(EquipValueUC), new PropertyMetadata(string.Empty, OnCeDianConfigPropertyChanged));
        /// <summary>
        /// ResetCeDianItems expects the parser to give, for each equipment number, a list of
        /// letters (C, X, S). It also expects point-number lists under keys made of the number and
        /// the letter, such as "51C".
        /// </summary>
        [Category("AlarmCenter Properties"), Description("设备测点集合配置字符串，例如51(C1_3,X1)+51(X)+52")]
        public string CeDianConfig
        {
            get { return (string)GetValue(CeDianConfigProperty); }
            set { SetValue(CeDianConfigProperty, value); }
        }
        /// <summary>
        /// InitializeComponent must run first, because the localisation and visibility steps touch
        /// named XAML elements.
        /// </summary>
        public EquipValueUC()
        {
            InitializeComponent();
            EquipValueResourcesLocalization();
            // In the designer the data centre is skipped, and so is its proxy; the ZiChan columns
            // stay visible there.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                if (DataCenter.DataCenter.ProxyIsOk)
                {
                    // The ZiChan column of both grids is collapsed when the connected proxy
                    // reports no SupportZCGL.
                    if (DataCenter.DataCenter.proxy.SupportZCGL() == false)
                    {
                        dcYcpZiChanID.Visibility = System.Windows.Visibility.Collapsed;
                        dcYxpZiChanID.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// The three tab headers set here are plain text; ResetCeDianItems replaces them with text
        /// that carries item counts once its lists are non-empty.
        /// </summary>
        private void EquipValueResourcesLocalization()
        {
            this.tabYcp.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.tabYcp");
            this.tabYxp.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.tabYxp");
            this.tabSet.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.tabSet");

            this.dcYcEqpNo.Header = ResourceService.GetString("AlarmCenter.addin.Config.ColumnNames.EquipNo");
            this.dcYcpAlarmState.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.AlarmState");
            this.dcYcpNo.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.YcpNo");
            this.dcYcpName.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.YcpName");
            this.dcYcpValue.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.YcpValue");
            this.dcYcpCurve.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.Curve");
            this.dcYcpProcAdvice.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.Advice");

            this.dcYxEqpNo.Header = ResourceService.GetString("AlarmCenter.addin.Config.ColumnNames.EquipNo");
            this.dcYxpAlarmState.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.AlarmState");
            this.dcYxpNo.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.YxpNo");
            this.dcYxpName.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.YxpName");
            this.dcYxpValue.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.YxpValue");
            this.dcYxpProcAdvice.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.Advice");
            this.dcSetName.Header = ResourceService.GetString("AlarmCenter.addin.EquipValue.SetName");
            
            this.dcYcpRelatedPic.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.DingWei");
            this.dcYcpRelatedVideo.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.Video");
            this.dcYcpZiChanID.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ZiChan");
            this.dcYcpPlanNo.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.Plan");
            this.dcYxpRelatedPic.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.DingWei");
            this.dcYxpRelatedVideo.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.Video");
            this.dcYxpZiChanID.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ZiChan");
            this.dcYxpPlanNo.Header = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.Plan");
        }

        /// <summary>
        /// Builds the analog, digital and setpoint lists from the parsed config. Equipment missing
        /// from the data centre's dictionary is skipped. An empty parse clears all grids but
        /// leaves tab visibility as it was.
        /// </summary>
        private void ResetCeDianItems(string ceDianConfig)
        {
            // Key is the equipment number and value its letter list; an empty list stands for
            // every item of that equipment.
            Dictionary<int, List<string>> dicEquip;
            // Keyed by number plus letter, such as "51C"; an empty list stands for every point of
            // that kind.
            Dictionary<string, List<int>> dicDian;
            GWUserLibCommon.GetDicOfCeDianConfig(ceDianConfig, out dicEquip, out dicDian);
            // Nothing parsed means nothing to show, so all grids are cleared at once. The SQL
            // below also depends on this return, because it needs at least one key.
            if (dicEquip.Keys.Count == 0)
            {
                dgYcp.ItemsSource = null;
                dgYxp.ItemsSource = null;
                dgSet.ItemsSource = null;
                return;
            }
            // Shown again here, since an earlier config without points may have hidden it.
            this.tabControlEquip.Visibility = System.Windows.Visibility.Visible;
            //Ycp
            List<myProxy_YCItem> ycitems = new List<myProxy_YCItem>();
            // Each equipment adds all its YC items when its letter list is empty. It adds the YC
            // items under "{n}C" when the list holds C, and none otherwise. Example: list
            // {"C","X"} with "51C" → [1,3] adds YC items 1 and 3 of equipment 51, in that order.
            foreach (var kvpEquip in dicEquip)
            {
                int equipNo = kvpEquip.Key;
                if (!Proxy_DataCenter.EqpItemDict.Keys.Contains(equipNo))
                {
                    continue;
                }
                myEquipItem equipItem = Proxy_DataCenter.EqpItemDict[equipNo];
                List<string> list = kvpEquip.Value;
                if (list.Count == 0)
                {
                    ycitems.AddRange(equipItem.YCItemDict.Values);
                }
                else if (list.Contains("C"))
                {
                    string key = string.Format("{0}C", equipNo);
                    List<int> pointNos = dicDian[key];
                    if (pointNos.Count == 0)
                    {
                        ycitems.AddRange(equipItem.YCItemDict.Values);
                    }
                    else
                    {
                        foreach (int ycNo in pointNos)
                        {
                            ycitems.Add(equipItem.YCItemDict[ycNo]);
                        }
                    }
                }
            }
            // With no Ycp items the Yxp tab is preselected. The Yxp step may move the selection on
            // again if it is empty too.
            if (ycitems.Count == 0)
            {
                dgYcp.ItemsSource = null;
                this.tabYcp.Visibility = System.Windows.Visibility.Collapsed;
                this.tabControlEquip.SelectedItem = tabYxp;
            }
            else
            {
                this.tabYcp.Visibility = System.Windows.Visibility.Visible;
                dgYcp.ItemsSource = ycitems;
                // The header shows the count, for example "<tab text> ( 3 )" for three items.
                this.tabYcp.Header = string.Format("{0} ( {1} )", ResourceService.GetString("AlarmCenter.addin.EquipValue.tabYcp"), dgYcp.Items.Count);
                this.tabControlEquip.SelectedItem = tabYcp;
            }

            //Yxp
            List<myProxy_YXItem> yxitems = new List<myProxy_YXItem>();
            // Same selection rules as the Ycp loop, using the X letter, the "{n}X" key and
            // YXItemDict.
            foreach (var kvpEquip in dicEquip)
            {
                int equipNo = kvpEquip.Key;
                if (!Proxy_DataCenter.EqpItemDict.Keys.Contains(equipNo))
                {
                    continue;
                }
                myEquipItem equipItem = Proxy_DataCenter.EqpItemDict[equipNo];
                List<string> list = kvpEquip.Value;
                if (list.Count == 0)
                {
                    yxitems.AddRange(equipItem.YXItemDict.Values);
                }
                else if (list.Contains("X"))
                {
                    string key = string.Format("{0}X", equipNo);
                    List<int> pointNos = dicDian[key];
                    if (pointNos.Count == 0)
                    {
                        yxitems.AddRange(equipItem.YXItemDict.Values);
                    }
                    else
                    {
                        foreach (int yxNo in pointNos)
                        {
                            yxitems.Add(equipItem.YXItemDict[yxNo]);
                        }
                    }
                }
            }
            if (yxitems.Count == 0)
            {
                dgYxp.ItemsSource = null;
                this.tabYxp.Visibility = System.Windows.Visibility.Collapsed;
                // The selection moves only if the Yxp tab holds it, which happens when the Ycp
                // list was also empty.
                if (this.tabControlEquip.SelectedItem == tabYxp)
                {
                    this.tabControlEquip.SelectedItem = tabSet;
                }
            }
            else
            {
                this.tabYxp.Visibility = System.Windows.Visibility.Visible;
                dgYxp.ItemsSource = yxitems;
                this.tabYxp.Header = string.Format(" {0}( {1} )", ResourceService.GetString("AlarmCenter.addin.EquipValue.tabYxp"), dgYxp.Items.Count);
            }

            //Set
            DataTable dtSetParm;
            List<DataRow> itemRows = new List<DataRow>();
            // Builds the IN list from every parsed equipment number, such as "51,52", or "51" for
            // one key. Numbers missing from EqpItemDict are still queried, but their rows are
            // skipped below.
            string equipSQL = dicEquip.Keys.Count > 1 ? string.Join(",", dicEquip.Keys) : dicEquip.Keys.First().ToString();
            string sqlStr = string.Format("SELECT * FROM SetParm WHERE equip_no IN ({0}) ORDER BY equip_no,set_no", equipSQL);
            dtSetParm = DataCenter.DataCenter.db_proxy.GetDataTableFromSQL(sqlStr);
            // Every row is tested against every equipment. itemRows therefore follows the
            // dictionary's equipment order and, within one equipment, the query's set_no order.
            foreach (var kvpEquip in dicEquip)
            {
                int equipNo = kvpEquip.Key;
                if (!Proxy_DataCenter.EqpItemDict.Keys.Contains(equipNo))
                {
                    continue;
                }
                List<string> list = kvpEquip.Value;
                string key = string.Format("{0}S", equipNo);
                foreach (DataRow row in dtSetParm.Rows)
                {
                    int set_equip, set_set;
                    // Rows whose equip_no or set_no is not an integer, or that belong to another
                    // equipment, are skipped. An equipment with no bracket list keeps every
                    // setpoint, and one with S keeps all or only the listed numbers. The login
                    // user must also be allowed to control that setpoint.
                    if (Int32.TryParse(row["equip_no"].ToString(), out set_equip)
                     && Int32.TryParse(row["set_no"].ToString(), out set_set)
                     && set_equip == equipNo
                     && (dicEquip[equipNo].Count == 0
                         || (list.Contains("S") && (dicDian[key].Count == 0 || dicDian[key].Contains(set_set))))
                     && DataCenter.DataCenter.LoginUser.CanControl2SetItem(set_equip,set_set)
                     )
                    {
                        itemRows.Add(row);
                    }
                }
            }
            // All three lists empty leaves the set tab selected; the whole tab control is then
            // hidden. The next non-empty config shows it again.
            if (itemRows.Count == 0)
            {
                dgSet.ItemsSource = null;
                this.tabSet.Visibility = System.Windows.Visibility.Collapsed;
                if (this.tabControlEquip.SelectedItem == tabSet)
                    this.tabControlEquip.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.tabSet.Visibility = System.Windows.Visibility.Visible;
                dgSet.ItemsSource = itemRows;
                this.tabSet.Header = string.Format(" {0}( {1} )", ResourceService.GetString("AlarmCenter.addin.EquipValue.tabSet"), dgSet.Items.Count);
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the Ycp row item. Equipment 51, YC 3 gives scdm
        /// "51,3" and the view name "C:51,3/&lt;Curve&gt;:&lt;equip name&gt;{&lt;yc name&gt;}".
        /// </summary>
        private void buttonCurve_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            myProxy_YCItem item = button.DataContext as myProxy_YCItem;
            string equipName = DataCenter.Proxy_DataCenter.EqpItemDict[item.m_iEquipNo].EquipItem.m_EquipNm;
            string ycName = item.m_YCNm;
            string header = ResourceService.GetString("AlarmCenter.addin.EquipValue.Curve")
                            + ":" + equipName + "{" +
                            ycName + "}";
            string scdm = string.Format("{0},{1}", item.m_iEquipNo, item.m_iYCNo);
            string addinName = string.Format("C:{0}/{1}", scdm, header);
            FrameworkElement parent = this.Parent as FrameworkElement;
            // Checks whether the control sits two levels below a GWPageWindow. If so, the curve
            // opens in a new modal GWPageWindow; otherwise the data centre loads it as a view.
            if (parent != null && parent.Parent != null && parent.Parent.GetType() == typeof(GWPageWindow))
            {
                GWPageWindow pw = new GWPageWindow(addinName);
                pw.ShowDialog();
            }
            else
            {
                DataCenter.DataCenter.LoadView(addinName);
            }

        }

        /// <summary>
        /// Opens the editor only for administrators or users who may open the system config page;
        /// other users' right-clicks do nothing.
        /// </summary>
        private void SetNameOrBuFang_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UserItem loginUser = DataCenter.DataCenter.LoginUser;
            if (loginUser.IsAdministrator || loginUser.CanOpen2Addin("AlarmCenter.SystemConfig.SystemConfigPage"))
            {
                TextBlock tb = sender as TextBlock;
                Grid g = sender as Grid;
                EquipValue.SetWindow sw;
                // A TextBlock sender opens SetWindow with true, and a Grid sender with false. The
                // sender is one or the other, so at most one window opens per click.
                if (tb != null)
                {
                    sw = new EquipValue.SetWindow(tb.DataContext, true);
                    sw.ShowDialog();
                }
                if (g != null)
                {
                    sw = new EquipValue.SetWindow(g.DataContext, false);
                    sw.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The image Tag chooses the row type. "C" in any case reads a Ycp item, and any other Tag
        /// reads a Yxp item.
        /// </summary>
        private void imgRelatedPic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            int equipNo, ycyxNo;
            string pic, video, ziChan, planNo;
            string ycyxFlag = img.Tag.ToString().ToUpper();
            if (ycyxFlag == "C")
            {
                myProxy_YCItem ycItem = img.DataContext as myProxy_YCItem;
                equipNo = ycItem.m_iEquipNo;
                ycyxNo = ycItem.m_iYCNo;
                pic = ycItem.related_pic;
                video = ycItem.related_video;
                ziChan = ycItem.ZiChanID;
                planNo = ycItem.PlanNo;
            }
            else
            {
                myProxy_YXItem yxItem = img.DataContext as myProxy_YXItem;
                equipNo = yxItem.m_iEquipNo;
                ycyxNo = yxItem.m_iYXNo;
                pic = yxItem.related_pic;
                video = yxItem.related_video;
                ziChan = yxItem.ZiChanID;
                planNo = yxItem.PlanNo;
            }
            string outStr = string.Empty;
            // Extra data goes along only when video, plan or ZiChan is non-blank; otherwise an
            // empty string goes. Example: equipment 51, Ycp 3, plan "P1" gives
            // "P[51(C3)/P1];V[<video>];Z[<zichan>]".
            if (!string.IsNullOrWhiteSpace(video) || !string.IsNullOrWhiteSpace(planNo) || !string.IsNullOrWhiteSpace(ziChan))
            {
                string value = string.Format("{0}({1}{2})/{3}", equipNo, ycyxFlag, ycyxNo, planNo);
                outStr = string.Format("P[{0}];V[{1}];Z[{2}]", value, video, ziChan);
            }
            DataCenter.DataCenter.LoadView(pic, false, true, outStr, true);
        }

        /// <summary>
        /// The image Tag carries the ZiChan id, which opens in a modal window.
        /// </summary>
        private void imgZiChanID_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            string ziChanID = img.Tag.ToString();
            GWZiChanWindow ziChanWindow = new GWZiChanWindow(ziChanID);
            ziChanWindow.ShowDialog();
        }
    }
}
