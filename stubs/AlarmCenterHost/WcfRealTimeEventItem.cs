// Stand-in for the host program's AlarmCenterWcfServiceLibrary: the event item sent to the server.
using System;

namespace AlarmCenterWcfServiceLibrary
{
    public class WcfRealTimeEventItem
    {
        public bool bConfirmed;
        public DateTime Dt_Confirmed;
        public int Equipno;
        public string EventMsg;
        public string Proc_advice_Msg;
        public DateTime Time;
        public string Type;
        public string User_Confirmed;
        public string Wavefile;
        public int Ycyxno;
        public int Level;
        public string Related_pic;
        public string m_related_video;
        public string m_PlanNo;
        public string m_ZiChanID;

        public override string ToString()
        {
            return string.Format("{0} {1}{2} level {3} \"{4}\" by {5}", Equipno, Type, Ycyxno, Level, EventMsg, User_Confirmed);
        }
    }
}
