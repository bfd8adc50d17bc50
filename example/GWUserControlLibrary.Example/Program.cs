/*
 * Points the database proxy at a SQLite file in the application root, builds and seeds that file
 * on first run only, then sets DataCenter's static login and ready flags and fills
 * Proxy_DataCenter with one equipment and one event. After that it builds one tab per library page
 * and runs a WPF Application on a window holding the tabs. The connection string must be set
 * before CreateDatabase, which opens its connection from it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using Microsoft.Data.Sqlite;

namespace AlarmCenter.GWUserControlLibrary.Example
{
    /// <summary>
    /// Does the host program's part: fills the stand-ins' data centre with one equipment, then shows
    /// the library's pages in one window. Runs on Windows.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF controls must be created on a single-threaded apartment thread; without this
        /// attribute the first control constructed throws InvalidOperationException.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            string dbFile = Path.Combine(General.GetApplicationRootPath(), "AlarmCenter.db");
            // Checked before anything connects, because opening a Microsoft.Data.Sqlite connection
            // to a missing file creates an empty one, after which File.Exists would always be
            // true.
            bool isNew = !File.Exists(dbFile);
            DataCenter.DataCenter.db_proxy.ConnectionString = "Data Source=" + dbFile;
            // An existing file is reused unchanged, so edits to Schema.sql or to the seed rows
            // take effect only once the file is deleted.
            if (isNew)
            {
                CreateDatabase();
            }
            // With IsAdministrator set, CanOpen2Addin, CanBrowse2Equip and CanControl2SetItem all
            // return true, so the user's lists can stay empty.
            DataCenter.DataCenter.LoginUser = new UserItem { UserName = "admin", IsAdministrator = true };
            DataCenter.DataCenter.ProxyIsOk = true;
            DataCenter.DataCenter.db_ProxyIsOk = true;
            // Dictionary.Add throws ArgumentException on a key already present, so this runs once
            // per process.
            FillEquipment();

            var tabs = new TabControl();
            AddTab(tabs, "Equipment tree", new GWPageTree(null));
            AddTab(tabs, "Equipment 1", new GWPageEquipValue(null, "1"));
            AddTab(tabs, "Curves", new GWPageCurveScan(null, "1,1"));
            AddTab(tabs, "Events and plan", new EventsPlanUC { EventsPlanConfig = "1/P1" });
            AddTab(tabs, "Grid", CreateGrid());
            // Run blocks until the window closes and Main then returns.
            new Application().Run(new Window { Title = "GWUserControlLibrary example", Width = 1000, Height = 600, Content = tabs });
        }

        static void AddTab(TabControl tabs, string header, object content)
        {
            tabs.Items.Add(new TabItem { Header = header, Content = content });
        }

        static void CreateDatabase()
        {
            using (var connection = new SqliteConnection(DataCenter.DataCenter.db_proxy.ConnectionString))
            {
                connection.Open();
                // Microsoft.Data.Sqlite runs every statement in one command text, so the whole
                // schema script goes through a single ExecuteNonQuery; no values are passed, so no
                // parameters are bound.
                Execute(connection, File.ReadAllText(Path.Combine(General.GetApplicationRootPath(), "Schema.sql")));
                string snapshot = "INSERT INTO GWSnapshotConfig (ID, SnapshotName, SnapshotLevelMin, SnapshotLevelMax, IconRes, IsShow) VALUES ($p0, $p1, $p2, $p3, $p4, 1)";
                // Binds $p0=1, $p1="Alarms", $p2=3, $p3=8, $p4="alarm.png", with IsShow fixed at 1
                // in the SQL text.
                Execute(connection, snapshot, 1, "Alarms", 3, 8, "alarm.png");
                Execute(connection, snapshot, 2, "Notices", 0, 2, "notice.png");
                Execute(connection, "INSERT INTO Administrator (Administrator, MobileTel) VALUES ($p0, $p1)", "admin", "13800000000");
                Execute(connection, "INSERT INTO AlarmProc (Proc_Code, Proc_Module, Proc_Name) VALUES ($p0, $p1, $p2)", 1, "GWTelMsg.dll", "SMS");
                string setParm = "INSERT INTO SetParm (equip_no, set_no, set_nm) VALUES ($p0, $p1, $p2)";
                Execute(connection, setParm, 1, 1, "Reset alarm");
                Execute(connection, setParm, 1, 2, "Start fan");
            }
        }

        static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named by position, so the SQL must use $p0, $p1 and so on in
                    // the order the values are passed.
                    command.Parameters.AddWithValue("$p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        static void FillEquipment()
        {
            var equip = new myEquipItem();
            equip.EquipItem.m_EquipNm = "Equipment 1";
            equip.EquipItem.m_State = EquipState.CommunicaitonOK;
            equip.EquipItem.m_Bufang = true;
            // The dictionary key matches m_iYCNo. Value joins Convert.ToString of the value with
            // the unit under the current culture, giving "21.5°C", or "21,5°C" where the decimal
            // separator is a comma.
            equip.YCItemDict.Add(1, new myProxy_YCItem { m_iEquipNo = 1, m_iYCNo = 1, m_YCNm = "Temperature", m_Unit = "°C", m_YCValue = 21.5, m_bHasHistoryCcurve = true, m_Bufang = true });
            // The boxed int 40 gives a Value of "40%".
            equip.YCItemDict.Add(2, new myProxy_YCItem { m_iEquipNo = 1, m_iYCNo = 2, m_YCNm = "Humidity", m_Unit = "%", m_YCValue = 40, m_Bufang = true });
            equip.YXItemDict.Add(1, new myProxy_YXItem { m_iEquipNo = 1, m_iYXNo = 1, m_YXNm = "Door", Value = "Closed", m_Bufang = true });
            // Key 1 matches the m_iEquipNo of both points and the Equipno of the event below.
            Proxy_DataCenter.EqpItemDict.Add(1, equip);
            // Level 3 lies inside the 3 to 8 level range of the "Alarms" row seeded in
            // GWSnapshotConfig.
            Proxy_DataCenter.RealTimeEventList.Add(new myRealTimeEventItem { Time = DateTime.Now, Level = 3, Equipno = 1, Type = "C", Ycyxno = 1, EventMsg = "Temperature high" });
        }

        /// <summary>
        /// A grid of twelve rows, five a page, sorted by its one column that carries SortDirection.
        /// </summary>
        static PSEDataGridUC CreateGrid()
        {
            var table = new DataTable();
            // Typed int so that sorting on it is numeric. Name is a string column, so sorting by
            // Name puts "Row 10" before "Row 2".
            table.Columns.Add("No", typeof(int));
            table.Columns.Add("Name");
            // Twelve rows at five a page make pages of 5, 5 and 2 rows.
            for (int i = 1; i <= 12; i++)
            {
                table.Rows.Add(i, "Row " + i);
            }
            // With AutoGenerateColumns off, only the two columns added below are shown.
            var dataGrid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true };
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "No", Binding = new Binding("No"), SortMemberPath = "No", SortDirection = ListSortDirection.Ascending });
            dataGrid.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding("Name"), SortMemberPath = "Name" });
            var grid = new PSEDataGridUC { PSDataGrid = dataGrid, ItemsPerPage = 5 };
            // The grid makes its view model when it loads; the rows come after, as the host's would.
            grid.Loaded += (sender, e) => grid.DtSource = table;
            return grid;
        }
    }
}
