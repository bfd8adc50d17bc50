/*
 * A user control that lets the user pick a day range with four radio buttons (today, this week,
 * this month, or a custom pair of date pickers) and returns it as a two-element array. The
 * constructor loads the control and sets localized labels, but only outside the designer and when
 * DataCenter.DataCenter.ProxyIsOk. It then checks the today button, sets both pickers to today and
 * puts the four buttons in one group. Callers read the range with GetBeginEndDays, which returns
 * null after showing a reminder dialog when the custom dates are missing or reversed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows;


using AlarmCenter.DataCenter;
using AlarmCenter.Core;
using AlarmCenter.GWWpfCustomControlLibrary;

using System.ComponentModel;

using ICSharpCode.Core;

namespace AlarmCenter.GWUserControlLibrary
{
    public partial class BeginEndDaysUC : GWWpfCustomControlLibrary.GWUserContentControl
    {
        public BeginEndDaysUC()
        {
            InitializeComponent();
            // In the designer, or when the proxy is not OK, no label text is set here.
            if (!DesignerProperties.GetIsInDesignMode(this) && DataCenter.DataCenter.ProxyIsOk)
            {
                BeginEndDaysResourcesLocalization();
            }
            // Defaults are set in every mode, so the control always starts on today with both
            // pickers set to today.
            InitBeginEndDays();
        }
        //资源词典本地化
        private void BeginEndDaysResourcesLocalization()
        {
            txBeginDate.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.BeginDate");
            txEndDate.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.EndDate");
            rabDay.Content = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.Today");
            rabWeek.Content = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.ThisWeek");
            rabMonth.Content = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.ThisMonth");
            rabSpecial.Content = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.Special");
        }

        private void InitBeginEndDays()
        {
            rabDay.IsChecked = true;
            dpkBegin.SelectedDate = DateTime.Today;
            dpkEnd.SelectedDate = DateTime.Today;
            // A new GUID becomes the radio group name, so the four buttons share one group,
            // distinct from every other instance.
            string groupName = Guid.NewGuid().ToString();
            rabDay.GroupName = groupName;
            rabWeek.GroupName = groupName;
            rabMonth.GroupName = groupName;
            rabSpecial.GroupName = groupName;
        }
        /// <summary>
        /// 获取当前开始结束天
        /// </summary>
        /// <returns>返回开始结束天</returns>
        public DateTime[] GetBeginEndDays()
        {
            DateTime begin, end;
            // Buttons are tested in the order today, week, month. If none of them is checked, the
            // custom branch reads the pickers.
            if (rabDay.IsChecked.GetValueOrDefault() && rabDay.IsChecked.HasValue)
            {//选择的当天
                begin = DateTime.Today;
                end = begin;
            }
            else if (rabWeek.IsChecked.GetValueOrDefault() && rabWeek.IsChecked.HasValue)
            {//选择的按周
                var dtofweek = DateTime.Today.DayOfWeek;
                // DayOfWeek converts to 0 for Sunday through 6 for Saturday, so the week starts on
                // Sunday. On a Wednesday i is 3 and begin is three days before today. On a Sunday
                // begin equals today.
                int i = (int)dtofweek;
                // Both bounds come from DateTime.Today, so they are midnight values with no time
                // of day.
                end = DateTime.Today;
                begin = DateTime.Today - new TimeSpan(i, 0, 0, 0);
            }
            else if (rabMonth.IsChecked.GetValueOrDefault() && rabMonth.IsChecked.HasValue)
            {
                // On the 17th i is 16, so begin is the 1st of this month. On the 1st, i is 0 and
                // begin equals today.
                int i = DateTime.Today.Day - 1;
                end = DateTime.Today;
                begin = DateTime.Today - new TimeSpan(i, 0, 0, 0);
			}
            else
            {//选择的最后一种，特殊
                DateTime? dtbegin = dpkBegin.SelectedDate;
                DateTime? dtend = dpkEnd.SelectedDate;
                // A missing date shows a reminder and returns null, so callers must check the
                // result for null before indexing it.
                if (!dtbegin.HasValue || !dtend.HasValue)
                {                    
					DataCenter.DataCenter.ShowInfoDialog(ResourceService.GetString("AlarmCenter.UI.Button.OK"),
													ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.MsgSelectDays"),
													ResourceService.GetString("AlarmCenter.UI.Remind"));
                    return null;
                }
				// Equal dates are accepted; only a begin date later than the end date is refused.
				if (dtbegin > dtend)
				{
					DataCenter.DataCenter.ShowInfoDialog(ResourceService.GetString("AlarmCenter.UI.Button.OK"),
													ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.MsgErrorDays"),
													ResourceService.GetString("AlarmCenter.UI.Remind"));
					return null;
				}
                begin = dtbegin.Value;
                end = dtend.Value;
            }
            // Element 0 is the begin date and element 1 is the end date.
            return new DateTime[2]{begin,end};
        }
    }
}
