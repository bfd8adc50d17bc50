// Stand-in for the host program's AlarmCenter.DataCenter: its login state, its log, its view
// loader, its database proxy (run on SQLite) and its server proxy. The server commands the
// equipment; here each command is written to the log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using AlarmCenter.Core;
using AlarmCenterWcfServiceLibrary;
using Microsoft.Data.Sqlite;

namespace AlarmCenter.DataCenter
{
    public static class DataCenter
    {
        static readonly object logLock = new object();

        /// <summary>
        /// Set by the host once the server answers.
        /// </summary>
        public static bool ProxyIsOk;

        /// <summary>
        /// Set by the host once the database answers.
        /// </summary>
        public static bool db_ProxyIsOk;

        public static UserItem LoginUser;

        public static readonly ServerProxy proxy = new ServerProxy();

        public static readonly DbProxy db_proxy = new DbProxy();

        public static void ShowInfoDialog(string buttonText, string message, string title)
        {
            MessageBox.Show(message, title);
        }

        /// <summary>
        /// Appends a timestamped line to AlarmCenter.log in the application root.
        /// </summary>
        public static void WriteLogFile(string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine);
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(General.GetApplicationRootPath(), "AlarmCenter.log"), line);
            }
        }

        /// <summary>
        /// The host opens the view; here the request is logged.
        /// </summary>
        public static void LoadView(string view)
        {
            WriteLogFile("LoadView " + view);
        }

        public static void LoadView(string view, bool isDialog, bool isRelated, string parameter, bool isNewWindow)
        {
            WriteLogFile(string.Format("LoadView {0} {1} {2} {3} {4}", view, isDialog, isRelated, parameter, isNewWindow));
        }
    }

    /// <summary>
    /// Runs the host's SQL on the SQLite database that ConnectionString names.
    /// </summary>
    public class DbProxy
    {
        public string ConnectionString { get; set; }

        public DataTable GetDataTableFromSQL(string sql)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        public object GetObjectFromSQL(string sql)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// The server that commands the equipment. Each command is written to the log.
    /// </summary>
    public class ServerProxy
    {
        public bool IsZCGLSupported { get; set; }

        public bool IsDDCKSupported { get; set; }

        public bool SupportZCGL()
        {
            return IsZCGLSupported;
        }

        public bool SupportDDCK()
        {
            return IsDDCKSupported;
        }

        static void Command(string name, params object[] args)
        {
            DataCenter.WriteLogFile(name + " " + string.Join(", ", args));
        }

        public void SetWuBao(int equipNo, string type, int ycyxNo)
        {
            Command("SetWuBao", equipNo, type, ycyxNo);
        }

        public void Confirm2NormalState(int equipNo, string type, int ycyxNo)
        {
            Command("Confirm2NormalState", equipNo, type, ycyxNo);
        }

        public void ConfirmedRealTimeEventItem(WcfRealTimeEventItem item)
        {
            Command("ConfirmedRealTimeEventItem", item);
        }

        public void SendSMS(string telNo, string message)
        {
            Command("SendSMS", telNo, message);
        }

        public void SetEquipNm(int equipNo, string name)
        {
            Command("SetEquipNm", equipNo, name);
        }

        public void SetParm2(int equipNo, string mainInstruct, string minorInstruct, string value, string type, string user)
        {
            Command("SetParm2", equipNo, mainInstruct, minorInstruct, value, type, user);
        }

        public void SetYcpNm(int equipNo, int ycNo, string name)
        {
            Command("SetYcpNm", equipNo, ycNo, name);
        }

        public void SetYxpNm(int equipNo, int yxNo, string name)
        {
            Command("SetYxpNm", equipNo, yxNo, name);
        }

        /// <summary>
        /// The bytes of the point's curve file for that day, data\curve\yyyyMMdd\equipNo_ycNo.dat under
        /// the application root, or null where there is none.
        /// </summary>
        public byte[] GetCurveData(DateTime day, int equipNo, int ycNo)
        {
            string file = Path.Combine(General.GetApplicationRootPath(), "data", "curve", day.ToString("yyyyMMdd"),
                string.Format("{0}_{1}.dat", equipNo, ycNo));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }

    public static class Proxy_DataCenter
    {
        public static readonly Dictionary<int, myEquipItem> EqpItemDict = new Dictionary<int, myEquipItem>();

        public static readonly ObservableCollectionEx<myRealTimeEventItem> RealTimeEventList = new ObservableCollectionEx<myRealTimeEventItem>();
    }

    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
    }

    /// <summary>
    /// The logged-in user. An administrator may do everything; another user what the host listed.
    /// </summary>
    public class UserItem
    {
        public string UserName { get; set; }

        public bool IsAdministrator { get; set; }

        public List<string> Addins { get; } = new List<string>();

        public List<int> BrowseEquips { get; } = new List<int>();

        /// <summary>
        /// Set points as "equipNo.setNo".
        /// </summary>
        public List<string> ControlSetItems { get; } = new List<string>();

        public bool CanOpen2Addin(string addinName)
        {
            return IsAdministrator || Addins.Contains(addinName);
        }

        public bool CanBrowse2Equip(int equipNo)
        {
            return IsAdministrator || BrowseEquips.Contains(equipNo);
        }

        public bool CanControl2SetItem(int equipNo, int setNo)
        {
            return IsAdministrator || ControlSetItems.Contains(equipNo + "." + setNo);
        }
    }
}
