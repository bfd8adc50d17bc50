/*
 * Dialog that renames an equipment tree node and switches its arm state (BuFang/CheFang) for the
 * node's leaf equipment. The constructor binds the view model and localizes the controls;
 * btnOK_Click applies the checked changes and closes the window. Arm changes are posted to a plain
 * SynchronizationContext and run SetBufangOfViewModel down the tree to the leaves. There
 * SetLeafNodeOrOneEquipFatherNodeBufang parses the leaf's CeDianConfig with
 * GWUserLibCommon.GetDicOfCeDianConfig and sends ARMORDISARM commands per selected point or for
 * the whole equipment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AlarmCenter.DataCenter;
using ICSharpCode.Core;
using System.Threading;


namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// Interaction logic for SetWindow.xaml
    /// </summary>
    public partial class SetWindow : Window
    {
        GWEquipTreeItemViewModel model;
        /// <summary>
        /// Captured once at construction and sent as the user name with every arm command.
        /// </summary>
        string loginUser = DataCenter.DataCenter.LoginUser.UserName;

        public static string tbBufangStateFormat = ResourceService.GetString("AlarmCenter.addin.EquipListPad.tbBufangStateFormat");
        public static string tbNameStateFormat = ResourceService.GetString("AlarmCenter.addin.EquipListPad.tbNameStateFormat");
        /// <summary>
        /// A base SynchronizationContext's Post queues the callback to the thread pool, so arm
        /// commands run off the UI thread and may still be running after the window closes.
        /// </summary>
        public SynchronizationContext synch = new SynchronizationContext();
        public SetWindow(GWEquipTreeItemViewModel vm)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(AlarmCenter.Core.AlarmCenterTheme.ThemeResources);
            GWResourcesLocalization();
            model = vm;
            this.DataContext = vm;
            this.tbOldName.Text = string.Format(ResourceService.GetString("AlarmCenter.addin.EquipListPad.CurrentName"), model.Name);

            // The tip is shown for nodes with children, since an arm change reaches their
            // descendant leaves rather than the node itself.
            if (model.Children.Count > 0)
            {
                this.tbFatherNodeTip.Text = ResourceService.GetString("AlarmCenter.addin.EquipListPad.tbFatherNodeTip");
                this.tbFatherNodeTip.Visibility = Visibility.Visible;
            }
        }
        private void GWResourcesLocalization()
        {
            this.Title = ResourceService.GetString("AlarmCenter.addin.EquipListPad.SetWindowTitle");
            this.ckbChangeName.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.ckbChangeNm");
            this.tbPutNewName.Text = ResourceService.GetString("AlarmCenter.addin.EquipListPad.tbPutNewName");
            this.ckbChangeBufang.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.ckbChangeBufang");
            this.rbBuFang.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.rbBuFang");
            this.rbCheFang.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.rbCheFang");
            this.btnOK.Content = ResourceService.GetString("AlarmCenter.UI.Button.OK");
            this.btnCancel.Content = ResourceService.GetString("AlarmCenter.UI.Button.Cancel");
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 按钮ok的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string newName = txNewName.Text;
            int equipNo = 0;
            //设置名称
            if (ckbChangeName.IsChecked== true && !string.IsNullOrWhiteSpace(newName) && newName != model.Name)
            {
                var et = model.tag;
                // Auto-bound names are changed at the source through SetEquipNm, and only when the
                // tag's EquipNo parses and is a known equipment; the view model is not updated
                // here. Otherwise the name goes to the view model and the tag's Name entry.
                if (model.IsNameAutoBind)
                {
                    if (int.TryParse(et["EquipNo"].Value, out equipNo) && DataCenter.Proxy_DataCenter.EqpItemDict.Keys.Contains(equipNo))
                    {
                        DataCenter.DataCenter.proxy.SetEquipNm(equipNo, newName);
                    }
                }
                else
                {
                    model.Name = newName;
                    if (et["Name"] != null)
                        et["Name"].Value = model.Name;
                }
            }

            //设置布防
            if (ckbChangeBufang.IsChecked == true)
            {
                // A command is posted only when the current state is the opposite one; a null
                // state, shown as partial, is left as is by either choice, and nothing is sent
                // while the proxy reports not ready.
                if (rbBuFang.IsChecked == true && model.EquipBuFang != null && model.EquipBuFang == false)
                {
                    if (DataCenter.DataCenter.ProxyIsOk)
                        synch.Post(t => SetBufangOfViewModel(model, true), null);
                }
                if (rbCheFang.IsChecked == true && model.EquipBuFang != null && model.EquipBuFang == true)
                {
                    if (DataCenter.DataCenter.ProxyIsOk)
                        synch.Post(t => SetBufangOfViewModel(model, false), null);
                }                
            }

            this.Close();
        }
        /// <summary>
        /// 设置某个节点下所有实体节点的布撤防状态
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="isBufang"></param>
        private void SetBufangOfViewModel(GWEquipTreeItemViewModel vm,bool isBufang)
        {
            var tag = vm.tag;
            string tagEquipNo = tag["EquipNo"]?.Value;
            string ceDianConfig = tag["CeDianConfig"]?.Value;
            int iEquipNo;
            int.TryParse(tagEquipNo, out iEquipNo);
            if (vm.Children.Count > 0)
            {
                foreach (var v in vm.Children)
                {
                    SetBufangOfViewModel(v, isBufang);
                }
            }
            else
            {
                SetLeafNodeOrOneEquipFatherNodeBufang(iEquipNo, ceDianConfig, isBufang);
            }
        }
        /// <summary>
        /// Sends ARMORDISARM with "1" to arm or "0" to disarm, doing nothing when equipNo is not in
        /// EqpItemDict. Without parsed types one command targets tag "E{no}"; otherwise only the C
        /// and X lists keyed by this equipNo are used. Example: equipNo 5 with "5(C1,X)" sends
        /// "E5-C1" if point 1 exists, then "E5-X{n}" for every key of YXItemDict.
        /// </summary>
        private void SetLeafNodeOrOneEquipFatherNodeBufang(int equipNo,string ceDianConfig,bool isBufang)
        {
            myEquipItem mei;
            if (!Proxy_DataCenter.EqpItemDict.TryGetValue(equipNo, out mei))
                return;

            Dictionary<int, List<string>> dicEqpNo_CeDianTypes;
            Dictionary<string, List<int>> dicEqpNoCeDianType_CeDianNos;
            GWUserLibCommon.GetDicOfCeDianConfig(ceDianConfig,out dicEqpNo_CeDianTypes, out dicEqpNoCeDianType_CeDianNos );
            string tag;
            // Only the first equipment in the parsed dictionary is checked, even when the
            // configuration names several.
            if (dicEqpNo_CeDianTypes.Count == 0 || dicEqpNo_CeDianTypes.Values.First().Count  == 0)
            {
                tag = string.Format("E{0}", equipNo);
                DataCenter.DataCenter.proxy.SetParm2(equipNo, "ARMORDISARM", tag, isBufang ? "1" : "0", "S", loginUser);
                
            }
            else
            {
                string ycKey = string.Format("{0}C", equipNo);
                List<int> ycNos;
                if (dicEqpNoCeDianType_CeDianNos.TryGetValue(ycKey, out ycNos))
                {
                    // An empty list comes from a bare "C" and selects every key of YCItemDict.
                    if (ycNos.Count == 0)
                    {
                        foreach (int d in mei.YCItemDict.Keys)
                        {
                            tag = string.Format("E{0}-C{1}", equipNo, d);
                            DataCenter.DataCenter.proxy.SetParm2(equipNo, "ARMORDISARM", tag, isBufang ? "1" : "0", "S", loginUser);
                        }
                    }
                    else
                    {
                        foreach (int d in ycNos)
                        {
                            // Listed numbers that are not keys of YCItemDict are skipped.
                            if (mei.YCItemDict.Keys.Contains(d))
                            {
                                tag = string.Format("E{0}-C{1}", equipNo, d);
                                DataCenter.DataCenter.proxy.SetParm2(equipNo, "ARMORDISARM", tag, isBufang ? "1" : "0", "S", loginUser);
                            }
                        }
                    }
                }

                string yxKey = string.Format("{0}X", equipNo);
                List<int> yxNos;
                if (dicEqpNoCeDianType_CeDianNos.TryGetValue(yxKey, out yxNos))
                {
                    // Same rule for X: an empty list means every key of YXItemDict, otherwise only
                    // listed numbers found there.
                    if (yxNos.Count == 0)
                    {
                        foreach (int d in mei.YXItemDict.Keys)
                        {
                            tag = string.Format("E{0}-X{1}", equipNo, d);
                            DataCenter.DataCenter.proxy.SetParm2(equipNo, "ARMORDISARM", tag, isBufang ? "1" : "0", "S", loginUser);
                        }
                    }
                    else
                    {
                        foreach (int d in yxNos)
                        {
                            if (mei.YXItemDict.Keys.Contains(d))
                            {
                                tag = string.Format("E{0}-X{1}", equipNo, d);
                                DataCenter.DataCenter.proxy.SetParm2(equipNo, "ARMORDISARM", tag, isBufang ? "1" : "0", "S", loginUser);
                            }
                        }
                    }
                }
            }
        }
    }
}
