using System;
using System.IO;
using System.Runtime.CompilerServices;
using AlarmCenter.Core;
using Microsoft.Data.Sqlite;
using Xunit;

// The data-centre stand-in is static state, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlarmCenter.GWUserControlLibrary.Tests
{
    /// <summary>
    /// Points the db_proxy stand-in at a new SQLite database made from its shipped schema, as the host
    /// would, before anything touches GWUserLibCommon. Its static constructor then caches an empty
    /// GWSnapshotConfig, so every later read of DicEvtConfigs queries the table again.
    /// </summary>
    internal static class TestDataCenter
    {
        static bool ready;

        public static void EnsureDatabase()
        {
            if (ready) return;
            string file = Path.Combine(Path.GetTempPath(), "GWUserControlLibrary.Tests." + Guid.NewGuid().ToString("N") + ".db");
            DataCenter.DataCenter.db_proxy.ConnectionString = "Data Source=" + file;
            Execute(File.ReadAllText(Path.Combine(General.GetApplicationRootPath(), "Schema.sql")));
            DataCenter.DataCenter.db_ProxyIsOk = true;
            RuntimeHelpers.RunClassConstructor(typeof(GWUserLibCommon).TypeHandle);
            ready = true;
        }

        /// <summary>
        /// Runs SQL whose values are the parameters $p0, $p1, ...
        /// </summary>
        public static void Execute(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection(DataCenter.DataCenter.db_proxy.ConnectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("$p" + i, values[i]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
