/*
 * A dialog that confirms one real-time alarm event, records the operator's advice, and can text
 * the event to chosen phone numbers. Two tables are loaded from DataCenter.DataCenter.db_proxy in
 * field initializers. The constructor then merges theme resources, localizes text, binds the event
 * as DataContext, fills the SMS pickers and hides ckbWuBao for some levels. Numbers move from the
 * combo box into obSMSNameNos through AddSMSNameNoInOb, which keeps them unique. On confirm, the
 * event item is updated in place and copied into a WcfRealTimeEventItem, and the server calls are
 * posted to a SynchronizationContext before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Collections.ObjectModel;

using ICSharpCode.Core;
using AlarmCenter.DataCenter;
using AlarmCenter.Core;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// ConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        #region 成员定义
        /// <summary>
        /// Pairs a display label (Name_No) with the number that messages are sent to (No). The
        /// combo box displays Name_No and uses No as its selected value, and the list displays
        /// Name_No.
        /// </summary>
        public class SMSNameNo
        {
            string name_no;
            public string Name_No
            {
                get { return name_no; }
                set { name_no = value; }
            }
            string no;
            public string No
            {
                get { return no; }
                set { no = value; }
            }

            public SMSNameNo(string name_no, string no)
            {
                this.name_no = name_no;
                this.no = no;
            }
        }

        /// <summary>
        /// The event being confirmed. It is also the DataContext, and btnConfirm_Click changes it
        /// directly.
        /// </summary>
        private myRealTimeEventItem EventItem;

        private bool beConfirmed = false;

        private string procAdvice = string.Empty;

        /// <summary>
        /// A base SynchronizationContext, whose Post queues the callback to the thread pool. The
        /// confirmation and SMS calls therefore run off the window's thread.
        /// </summary>
        public SynchronizationContext synch = new SynchronizationContext();

        /// <summary>
        /// Field initializers run before the constructor body, so both queries have already run
        /// when InitSMS reads them. DtAdministrator supplies the names and mobile numbers for the
        /// combo box.
        /// </summary>
        System.Data.DataTable DtAdministrator = DataCenter.DataCenter.db_proxy.GetDataTableFromSQL("SELECT Administrator,MobileTel FROM Administrator ORDER BY Administrator");
        /// <summary>
        /// InitSMS offers SMS only when exactly one row matches either module.
        /// </summary>
        System.Data.DataTable DtAlarmProc = DataCenter.DataCenter.db_proxy.GetDataTableFromSQL("SELECT * FROM AlarmProc WHERE (Proc_Module='GWTelMsg.dll' OR Proc_Module='GWNetTelMsg.dll')");

        /// <summary>
        /// The numbers chosen for sending. Because it is an ObservableCollection, lstSMSNameNos
        /// updates as entries are added or removed.
        /// </summary>
        ObservableCollection<SMSNameNo> obSMSNameNos = new ObservableCollection<SMSNameNo>();
        List<SMSNameNo> ListAdmins = new List<SMSNameNo>();

        #endregion

        public ConfirmWindow(myRealTimeEventItem evtItem)
        {
            this.InitializeComponent();

            this.Resources.MergedDictionaries.Add(AlarmCenterTheme.ThemeResources);
            
            GWResourcesLocalization();
            EventItem = evtItem;
            this.DataContext = evtItem;
            // EventItem must be assigned before HideWuBaoCheckBox, which reads its Level.
            InitSMS();

            HideWuBaoCheckBox();
        }

        private void HideWuBaoCheckBox()
        {
            // Levels -1, 0, 10001 and 10002 hide the check box. Level -1 is also the value
            // btnConfirm_Click assigns when the box is checked.
            switch (EventItem.Level)
            {
                case -1:
                case 0:
                case 10001:
                case 10002:
                    ckbWuBao.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 资源词典本地化
        /// </summary>
        private void GWResourcesLocalization()
        {
            this.Title = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ConfirmWindowTitle");
            tbkPutIn.Text = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ConfirmPutInAdvice");
            btnConfirm.Content = ResourceService.GetString("AlarmCenter.UI.Button.OK");
            btnCancel.Content = ResourceService.GetString("AlarmCenter.UI.Button.Cancel");
            ckbSMS.Content = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.SendSMS");
            btnAddSMSNo.ToolTip = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.AddSMSNoToolTip");
            btnDelSMSNo.ToolTip = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.DelSMSNoToolTip");
            tbSMSNo.Text = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.tbSMSNo");
            ckbWuBao.Content = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ckbWuBao");
        }

        private void InitSMS()
        {
            // With zero or several matching rows, the SMS check box is collapsed and neither
            // picker is bound.
            if (DtAlarmProc != null && DtAlarmProc.Rows.Count == 1)
            {
                foreach (System.Data.DataRow dr in DtAdministrator.Rows)
                {
                    // Rows with a blank number are skipped. Each kept row is labelled "number
                    // (administrator)": for example, number 123 with administrator A gives "123
                    // (A)".
                    if (dr["MobileTel"] != null && !string.IsNullOrWhiteSpace(dr["MobileTel"].ToString()))
                    {
                        ListAdmins.Add(new SMSNameNo(string.Format("{0} ({1})", dr["MobileTel"], dr["Administrator"]), dr["MobileTel"].ToString()));
                    }
                }

                cbSMSNameNos.ItemsSource = ListAdmins;
                cbSMSNameNos.DisplayMemberPath = "Name_No";
                cbSMSNameNos.SelectedValuePath = "No";

                lstSMSNameNos.ItemsSource = obSMSNameNos;
                lstSMSNameNos.DisplayMemberPath = "Name_No";
            }
            else
            {
                ckbSMS.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void btnAddSMSNo_Click(object sender, RoutedEventArgs e)
        {
            SMSNameNo snn;
            // A listed administrator is added as selected. Otherwise any typed text becomes both
            // label and number, and blank text adds nothing.
            if (cbSMSNameNos.SelectedItem != null)
            {
                snn = cbSMSNameNos.SelectedItem as SMSNameNo;
                AddSMSNameNoInOb(snn);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(cbSMSNameNos.Text))
                {
                    snn = new SMSNameNo(cbSMSNameNos.Text, cbSMSNameNos.Text);
                    AddSMSNameNoInOb(snn);
                }
            }
        }
        private void AddSMSNameNoInOb(SMSNameNo snn)
        {
            bool bSame = false;
            // If the number is already listed, the existing entry is selected instead of adding a
            // duplicate. The loop runs through every entry without stopping early.
            foreach (SMSNameNo s in obSMSNameNos)
            {
                if (s.No == snn.No)
                {
                    bSame = true;
                    lstSMSNameNos.SelectedItem = s;
                }
            }
            if (!bSame)
                obSMSNameNos.Add(snn);

        }
        private void btnDelSMSNo_Click(object sender, RoutedEventArgs e)
        {
            if (lstSMSNameNos.SelectedItems != null && lstSMSNameNos.SelectedItems.Count > 0)
            {
                // i counts down from the last selected item, since each removal shrinks
                // SelectedItems.
                for (int i = lstSMSNameNos.SelectedItems.Count - 1; i >= 0; i--)
                {
                    obSMSNameNos.Remove(lstSMSNameNos.SelectedItems[i] as SMSNameNo);
                }
            }
        }
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The event item is updated before the copy is made, so the bound DataContext also
            // reflects the confirmation.
            procAdvice = tbProcAdvice.Text;
            EventItem.bConfirmed = true;
			EventItem.Proc_advice_Msg = procAdvice;
            EventItem.Dt_Confirmed = DateTime.Now;
            // With no logged-in user, or no user name, the confirming user is recorded as an empty
            // string.
            if (DataCenter.DataCenter.LoginUser == null || DataCenter.DataCenter.LoginUser.UserName == null)
            {
                EventItem.User_Confirmed = string.Empty;
            }
            else
            {
                EventItem.User_Confirmed = DataCenter.DataCenter.LoginUser.UserName;
            }
            AlarmCenterWcfServiceLibrary.WcfRealTimeEventItem wcfItem = new AlarmCenterWcfServiceLibrary.WcfRealTimeEventItem();

            wcfItem.bConfirmed = EventItem.bConfirmed;
            wcfItem.Dt_Confirmed = EventItem.Dt_Confirmed;
            wcfItem.Equipno = EventItem.Equipno;
            wcfItem.EventMsg = EventItem.EventMsg;
            wcfItem.Proc_advice_Msg = EventItem.Proc_advice_Msg;
            wcfItem.Time = EventItem.Time;
            wcfItem.Type = EventItem.Type;
            wcfItem.User_Confirmed = EventItem.User_Confirmed;
            wcfItem.Wavefile = EventItem.Wavefile;
            wcfItem.Ycyxno = EventItem.Ycyxno;
            // Only a checked box (true) counts. Unchecked or indeterminate keeps the event's own
            // level.
            if (ckbWuBao.IsChecked.GetValueOrDefault() && ckbWuBao.IsChecked.HasValue)
            {//勾选了无报，将等级设置成特殊等级-1，同时告诉S端无报状态
                wcfItem.Level = -1;
                DataCenter.DataCenter.proxy.SetWuBao(wcfItem.Equipno, wcfItem.Type, wcfItem.Ycyxno);
            }
            else
            {
                wcfItem.Level = EventItem.Level;
            }
            //告诉服务器确认的是状态量或开关量报警事件，将在超级终端中设置成一般状态
            if (wcfItem.Equipno > 0 && wcfItem.Type != null && (wcfItem.Type.ToUpper() == "C" || wcfItem.Type.ToUpper() == "X"))
            {
                DataCenter.DataCenter.proxy.Confirm2NormalState(wcfItem.Equipno, wcfItem.Type, wcfItem.Ycyxno);
            }

            wcfItem.Related_pic = EventItem.Related_pic;
            wcfItem.m_related_video = EventItem.related_video;
            wcfItem.m_PlanNo = EventItem.PlanNo;
            wcfItem.m_ZiChanID = EventItem.ZiChanID;
            
            bool isSendSMS = false;
            // SMS goes out only when the box is checked and at least one number is listed.
            if (ckbSMS.IsChecked.GetValueOrDefault() && ckbSMS.IsChecked.HasValue && lstSMSNameNos.Items.Count > 0)
            {
                isSendSMS = true;
            }
            // The listed numbers are copied here, on the window's thread, and the copy is read
            // later inside the posted callback.
            var clSNN = new List<SMSNameNo>(obSMSNameNos);

            #region 异步确认该报警事件和发送短信
            // The callback captures wcfItem, clSNN and isSendSMS, and reads the fields EventItem
            // and procAdvice. The window closes right after posting, without waiting for these
            // calls.
            synch.Post((param) =>
            {
                //异步确认该报警事件
                DataCenter.DataCenter.proxy.ConfirmedRealTimeEventItem(wcfItem);
                //异步发送短信
                if (isSendSMS)
                {
                    foreach (var snn in clSNN)
                    {
                        // The format receives the event message, the advice and the confirming
                        // user, in that order. The same text is sent to every listed number.
                        string EvtMsg = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.EvtMsgFmt");
                        string msg = string.Format(EvtMsg, EventItem.EventMsg, procAdvice, EventItem.User_Confirmed);
                        DataCenter.DataCenter.proxy.SendSMS(snn.No, msg);
                    }
                }
            }, null); 
            #endregion
            
            this.Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the window without touching the event item or calling the server.
            this.Close();
        }
    }
}
