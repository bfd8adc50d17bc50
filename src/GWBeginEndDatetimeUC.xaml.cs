/*
 * A user control with two date-time inputs for a begin and an end moment. Its labels are localized
 * only outside the designer and when DataCenter.DataCenter.ProxyIsOk. SetBeginEndDatetime loads
 * both values. GetBeginEndDatetime returns them as a two-element array, or null after a reminder
 * dialog when either is empty or the begin is later than the end.
 */
using System;
using System.Data;
using System.Windows;

using ICSharpCode.Core;
using AlarmCenter.DataCenter;
using AlarmCenter.GWWpfCustomControlLibrary;

using System.ComponentModel;

namespace AlarmCenter.GWUserControlLibrary
{
    public partial class GWBeginEndDatetimeUC : GWWpfCustomControlLibrary.GWUserContentControl
    {
        public GWBeginEndDatetimeUC()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this) && DataCenter.DataCenter.ProxyIsOk)
            {
                BeginEndDaysResourcesLocalization();
            }
        }



        //资源词典本地化
        private void BeginEndDaysResourcesLocalization()
        {
            txBeginDate.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.BeginDate");
            txEndDate.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.EndDate");
        }


        /// <summary>
        /// Either argument may be null. GetBeginEndDatetime then refuses to return a range until
        /// both inputs hold a value.
        /// </summary>
        public void SetBeginEndDatetime(DateTime? begin, DateTime? end)
        {
            beginDT.Value = begin;
            endDT.Value = end;
        }


        /// <summary>
        /// 获取当前开始结束时间区间
        /// </summary>
        /// <returns>返回开始结束时间</returns>
        public DateTime[] GetBeginEndDatetime()
        {
            DateTime begin, end;

            {
                DateTime? dtbegin = beginDT.Value;
                DateTime? dtend = endDT.Value;
                // A missing value shows a reminder and returns null, so callers must check for
                // null.
                if (!dtbegin.HasValue || !dtend.HasValue)
                {
                    DataCenter.DataCenter.ShowInfoDialog(ResourceService.GetString("AlarmCenter.UI.Button.OK"),
                                                    ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.BeginEndDays.MsgSelectDays"),
                                                    ResourceService.GetString("AlarmCenter.UI.Remind"));
                    return null;
                }
                // Full times are compared: 10:00 to 09:00 on the same day is refused, while equal
                // moments pass.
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
            // Element 0 is the begin and element 1 is the end, with their times of day kept.
            return new DateTime[2] { begin, end };
        }
    }
}
