/*
 * Supplies WPF value converters and shared helpers for alarm and equipment views. Snapshot event
 * configurations are read from the GWSnapshotConfig table into a static cache keyed by ID.
 * LevelToImageSourceConverter scans that cache for the entry whose level range holds a bound
 * level, then loads its icon through GetEventIconImage. GetDicOfCeDianConfig parses a
 * point-selection string into two lookup dictionaries that SetWindow uses to pick the points of an
 * equipment to act on. The other converters map booleans, nullable booleans and strings to
 * localized text or Visibility, and none supports ConvertBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using AlarmCenter.DataCenter;
using ICSharpCode.Core;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// Maps a nullable arm state to localized text: null gives the PatialBuFang string, false the
    /// CheFang string and true the BuFang string.
    /// </summary>
    public class IsBuFang2DescStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast accepts null or a boxed bool; any other bound type throws
            // InvalidCastException.
            bool? o = (bool?)value;
            string rtn = "";
            if (o == null) { rtn = ResourceService.GetString("AlarmCenter.BuFangState.PatialBuFang"); }
            else if (o.Value == false) { rtn = ResourceService.GetString("AlarmCenter.BuFangState.CheFang"); }
            else { rtn = ResourceService.GetString("AlarmCenter.BuFangState.BuFang"); }
            return rtn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public static class GWUserLibCommon
    {
        static Dictionary<int, GWUserControlLibrary.EventConfigProperties> _dicEvtConfigs;

        /// <summary>
        /// Runs the query once, on first use of the class; if the database proxy is not ready at
        /// that moment, the cache starts empty and is never refilled.
        /// </summary>
        static GWUserLibCommon()
        {
            _dicEvtConfigs = GetSnapshotEventConfigs();
        }
        public static Dictionary<int, GWUserControlLibrary.EventConfigProperties> DicEvtConfigs
        {
            get 
            {
                // While the cache is empty, each read runs the query again and returns the fresh
                // result without storing it, so callers can get a different dictionary on each
                // access.
                if (_dicEvtConfigs.Count == 0) return GetSnapshotEventConfigs();
                else return _dicEvtConfigs; 
            }
        }
        /// <summary>
        /// Parses a string such as "5(C1,X2_4)+6(C)" into equipment numbers with their type
        /// letters, and into point-number lists keyed by equipment number plus letter. Groups split
        /// on '+', items on '(' ')' and ','; item 0 is the equipment number. Tracing the example:
        /// key 5 gets C and X, "5C" gets [1], "5X" gets [2,3,4]; key 6 gets C with an empty "6C".
        /// Both outputs are always new dictionaries, empty for a null or blank string.
        /// </summary>
        public static void GetDicOfCeDianConfig(string ceDianConfigStr, out Dictionary<int, List<string>> dicEqpNo_CeDianTypes, out Dictionary<string, List<int>> dicEqpNoCeDianType_CeDianNos)
        {
            dicEqpNo_CeDianTypes = new Dictionary<int, List<string>>();
            dicEqpNoCeDianType_CeDianNos = new Dictionary<string, List<int>>();
            if (string.IsNullOrWhiteSpace(ceDianConfigStr)) return;
            string[] groups = ceDianConfigStr.Split(new char[] { '+' });
            char[] itemSeparators = new char[] { '(', ')', ',' };
            // Carries the equipment number from item 0 to the later items of its group; a number
            // repeated in a later group reuses the existing entries, so their types and numbers
            // merge.
            int lastEqpNo = -1;
            for (int i = 0; i < groups.Length; i++)
            {
                var items = groups[i].Split(itemSeparators);
                for (int j =0;j < items.Length; j++)
                {
                    // An empty item, such as the one after a closing ')', ends the group, so
                    // nothing after it is read.
                    if (string.IsNullOrWhiteSpace(items[j])) break;
                    if (j == 0 && int.TryParse(items[0],out lastEqpNo) && !dicEqpNo_CeDianTypes.Keys.Contains(lastEqpNo))
                    {
                        dicEqpNo_CeDianTypes.Add(lastEqpNo, new List<string>());
                    }
                    if (j > 0)
                    {
                        string[] itemParts = items[j].Split('_');
                        if (itemParts.Length == 1)
                        {
                            // Only the first character is the type letter, upper-cased so "c1" and
                            // "C1" both land under "5C".
                            string ceDianType = itemParts[0][0].ToString().ToUpper();
                            if (itemParts[0].Length == 1)//如果只有一个字母段
                            {
                                // A bare letter such as "C" leaves the list empty, and if the type
                                // already exists it clears the numbers gathered so far; SetWindow
                                // reads an empty list as every point of that type.
                                if (!dicEqpNo_CeDianTypes[lastEqpNo].Contains(ceDianType))
                                {
                                    dicEqpNo_CeDianTypes[lastEqpNo].Add(ceDianType);
                                    dicEqpNoCeDianType_CeDianNos.Add(lastEqpNo.ToString() + ceDianType, new List<int>());
                                }
                                else
                                {
                                    dicEqpNoCeDianType_CeDianNos[lastEqpNo.ToString() + ceDianType].Clear();
                                }
                            }
                            else if (itemParts[0].Length > 1)
                            {
                                int ceDianNo;
                                // The digits after the letter form one point number, e.g. "C12"
                                // adds 12; a non-numeric tail is ignored and duplicates are kept.
                                if (int.TryParse(itemParts[0].Substring(1), out ceDianNo))
                                {
                                    if (!dicEqpNo_CeDianTypes[lastEqpNo].Contains(ceDianType))
                                    {
                                        dicEqpNo_CeDianTypes[lastEqpNo].Add(ceDianType);
                                        dicEqpNoCeDianType_CeDianNos.Add(lastEqpNo.ToString() + ceDianType, new List<int> { ceDianNo });
                                    }
                                    else
                                    {
                                        dicEqpNoCeDianType_CeDianNos[lastEqpNo.ToString() + ceDianType].Add(ceDianNo);
                                    }
                                }
                            }
                        }
                        // One underscore marks an inclusive range, e.g. "X2_4" adds 2, 3 and 4; a
                        // start above the end gives an empty range. Items with two or more
                        // underscores match neither branch and are ignored.
                        if (itemParts.Length == 2)
                        {
                            string ceDianType = itemParts[0][0].ToString().ToUpper();
                            int start;
                            int end;
                            if (int.TryParse(itemParts[0].Substring(1), out start) && int.TryParse(itemParts[1],out end))
                            {
                                List<int> rangeNos = new List<int>();
                                for (int k = start; k <= end; k++)
                                {
                                    rangeNos.Add(k);
                                }
                                if (!dicEqpNo_CeDianTypes[lastEqpNo].Contains(ceDianType))
                                {
                                    dicEqpNo_CeDianTypes[lastEqpNo].Add(ceDianType);
                                    dicEqpNoCeDianType_CeDianNos.Add(lastEqpNo.ToString() + ceDianType, rangeNos);
                                }
                                else
                                {
                                    dicEqpNoCeDianType_CeDianNos[lastEqpNo.ToString() + ceDianType].AddRange(rangeNos);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a dictionary keyed by ID from visible rows in ID order, each marked selected with
        /// Count zero. It is empty when the proxy reports not ready or no rows return; a
        /// non-numeric ID or level makes int.Parse throw.
        /// </summary>
        private static Dictionary<int, EventConfigProperties> GetSnapshotEventConfigs()
        {
            var rtn = new Dictionary<int, EventConfigProperties>();
            if (!DataCenter.DataCenter.db_ProxyIsOk) return rtn;
            string sql = "SELECT [ID],[SnapshotName],[SnapshotLevelMin],[SnapshotLevelMax],[IconRes] FROM [GWSnapshotConfig] WHERE ([IsShow]=1) ORDER BY [ID]";
            var dt = AlarmCenter.DataCenter.DataCenter.db_proxy.GetDataTableFromSQL(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    int levelmin = int.Parse(dr["SnapshotLevelMin"].ToString().Trim());
                    int levelmax = int.Parse(dr["SnapshotLevelMax"].ToString().Trim());

                    // Rows whose minimum or maximum level equals 10002 are kept only when the
                    // proxy's SupportZCGL returns true.
                    if ((levelmin == 10002 || levelmax == 10002)
                        && !AlarmCenter.DataCenter.DataCenter.proxy.SupportZCGL()) continue;

                    int id = int.Parse(dr["ID"].ToString().Trim());
                    EventConfigProperties ecp = new EventConfigProperties();
                    ecp.ID = id;
                    ecp.Name = dr["SnapshotName"].ToString().Trim();
                    ecp.LevelMin = levelmin;
                    ecp.LevelMax = levelmax;
                    ecp.IconRes = dr["IconRes"].ToString().Trim();
                    ecp.IsSelected = true;
                    ecp.Count = 0;
                    rtn.Add(id, ecp);
                }
            }
            return rtn; 
        }
        /// <summary>
        /// Joins the application root, the picture\windows folder and iconRes into an absolute
        /// path. A SystemException, UriFormatException included, is logged and becomes a null
        /// image.
        /// </summary>
        public static BitmapImage GetEventIconImage(string iconRes)
        {
            string root = AlarmCenter.Core.General.GetApplicationRootPath() + @"\picture\windows\";
            try
            {
                Uri u = new Uri(root + iconRes, UriKind.Absolute);
                return new BitmapImage(u);
            }
            catch (SystemException)
            {
                DataCenter.DataCenter.WriteLogFile("系统实时快照找不到图片：" + root + iconRes);
                return null;
            }

        }
    }

    /// <summary>
    /// Holds one snapshot configuration for binding; only Count raises PropertyChanged, so changes
    /// to other properties do not reach the UI.
    /// </summary>
    public class EventConfigProperties : System.ComponentModel.INotifyPropertyChanged
    {
        private int count;
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
                NotifyPropertyChanged("Count");
            }
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public int LevelMin { get; set; }
        public int LevelMax { get; set; }
        public string IconRes { get; set; }
        public bool IsSelected { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Returns the icon of the first configuration, in dictionary enumeration order, whose
    /// inclusive LevelMin..LevelMax contains the level; e.g. level 5 with ranges 1-3 and 4-9 picks
    /// the second. Gives null when none matches.
    /// </summary>
    public class LevelToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or the unboxing cast throws.
            int svalue = (int)value;
            foreach (var ecp in GWUserControlLibrary.GWUserLibCommon.DicEvtConfigs.Values)
            {
                if (svalue >= ecp.LevelMin && svalue <= ecp.LevelMax)
                {
                    return GWUserControlLibrary.GWUserLibCommon.GetEventIconImage(ecp.IconRes);
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows the confirm button only while the value is false; System.Convert.ToBoolean turns null
    /// into false, so an unset value keeps it visible.
    /// </summary>
    public class BtnConfirmVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool svalue = System.Convert.ToBoolean(value);
            if (svalue) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Inverse of BtnConfirmVisibilityConverter: visible for true, collapsed for false or null.
    /// </summary>
    public class ImgConfirmedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool svalue = System.Convert.ToBoolean(value);
            if (svalue) return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Collapses for null or any value whose ToString is blank; all else, non-strings included, is
    /// visible.
    /// </summary>
    public class NotEmptyString2VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString())) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
