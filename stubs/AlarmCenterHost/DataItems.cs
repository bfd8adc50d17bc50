// Stand-in for the host program's AlarmCenter.DataCenter items: the equipment, its analog (YC) and
// digital (YX) points and the real-time events, which the host fills from the server.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AlarmCenter.Core;

namespace AlarmCenter.DataCenter
{
    public abstract class NotifyItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class EquipItem : NotifyItem
    {
        string equipNm;
        EquipState state;
        bool bufang;

        public string m_EquipNm { get { return equipNm; } set { Set(ref equipNm, value); } }

        public EquipState m_State { get { return state; } set { Set(ref state, value); } }

        public bool m_Bufang { get { return bufang; } set { Set(ref bufang, value); } }
    }

    public class myEquipItem
    {
        public EquipItem EquipItem { get; } = new EquipItem();

        public Dictionary<int, myProxy_YCItem> YCItemDict { get; } = new Dictionary<int, myProxy_YCItem>();

        public Dictionary<int, myProxy_YXItem> YXItemDict { get; } = new Dictionary<int, myProxy_YXItem>();
    }

    /// <summary>
    /// What an analog and a digital point share: the live value, the alarm flag and the links.
    /// </summary>
    public abstract class PointItem : NotifyItem
    {
        bool isAlarming;
        bool bufang;

        public int m_iEquipNo { get; set; }

        public bool IsAlarming { get { return isAlarming; } set { Set(ref isAlarming, value); } }

        public bool m_Bufang { get { return bufang; } set { Set(ref bufang, value); } }

        public string ProcAdvice { get; set; }

        public string related_pic { get; set; }

        public string related_video { get; set; }

        public string ZiChanID { get; set; }

        public string PlanNo { get; set; }
    }

    public class myProxy_YCItem : PointItem
    {
        string ycNm;
        object ycValue;

        public int m_iYCNo { get; set; }

        public string m_YCNm { get { return ycNm; } set { Set(ref ycNm, value); } }

        public string m_Unit { get; set; }

        public bool m_bHasHistoryCcurve { get; set; }

        public object m_YCValue
        {
            get { return ycValue; }
            set
            {
                Set(ref ycValue, value);
                OnPropertyChanged("Value");
            }
        }

        public bool m_IsAlarm { get { return IsAlarming; } }

        public string Value { get { return Convert.ToString(m_YCValue) + m_Unit; } }
    }

    public class myProxy_YXItem : PointItem
    {
        string yxNm;
        string value;

        public int m_iYXNo { get; set; }

        public string m_YXNm { get { return yxNm; } set { Set(ref yxNm, value); } }

        /// <summary>
        /// The state text of the point.
        /// </summary>
        public string Value { get { return value; } set { Set(ref this.value, value); } }
    }

    public class myRealTimeEventItem
    {
        public DateTime Time;
        public int Level;
        public int Equipno;
        public string Type;
        public int Ycyxno;
        public string EventMsg;
        public string Wavefile;
        public string Related_pic;
        public string related_video;
        public string PlanNo;
        public string ZiChanID;
        public bool bConfirmed;
        public string Proc_advice_Msg;
        public DateTime Dt_Confirmed;
        public string User_Confirmed;

        public string Caption
        {
            get { return string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", Time, EventMsg); }
        }
    }
}
