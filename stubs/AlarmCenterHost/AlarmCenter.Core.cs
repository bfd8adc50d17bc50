// Stand-in for the host program's AlarmCenter.Core: the application root, the theme, the equipment
// states and the curve point.
using System;
using System.Windows;

namespace AlarmCenter.Core
{
    public static class General
    {
        /// <summary>
        /// The application's base folder with no trailing separator.
        /// </summary>
        public static string GetApplicationRootPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }

    /// <summary>
    /// The host's theme is art; here it is one empty dictionary.
    /// </summary>
    public static class AlarmCenterTheme
    {
        public static readonly ResourceDictionary ThemeResources = new ResourceDictionary();
    }

    public enum EquipState
    {
        OK,
        Alarm,
        Notice,
        Offline,
        Initial,
        CommunicaitonOK,
        HaveAlarm,
        HaveSetParm,
        NoCommunication,
        CheFang
    }

    /// <summary>
    /// One curve point: datetime is an OLE Automation date.
    /// </summary>
    public class mySeriesPoint
    {
        public double datetime;
        public float value;
        public int SeriesPointType;
    }
}
