/*
 * Checks two GWUserLibCommon results: how GetDicOfCeDianConfig splits a point-config string into
 * equipment numbers, point types and point numbers, and which GWSnapshotConfig rows DicEvtConfigs
 * exposes. Each test runs on the shared SQLite database that TestDataCenter builds once. The
 * snapshot test empties its table afterwards, so later tests find it as before.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AlarmCenter.GWUserControlLibrary.Tests
{
    public class GWUserLibCommonTests
    {
        public GWUserLibCommonTests()
        {
            TestDataCenter.EnsureDatabase();
        }

        [Fact]
        public void PointConfigGroupsPointsByEquipmentAndType()
        {
            Dictionary<int, List<string>> types;
            Dictionary<string, List<int>> numbers;

            // Equipment 51 appears twice and its types merge under one key. C1_3 expands to points
            // 1 to 3, and 52, with no brackets, gets a key with no types.
            GWUserLibCommon.GetDicOfCeDianConfig("51(C1_3,X1)+51(X)+52", out types, out numbers);

            Assert.Equal(new[] { 51, 52 }, types.Keys);
            Assert.Equal(new[] { "C", "X" }, types[51]);
            Assert.Empty(types[52]);
            Assert.Equal(new[] { "51C", "51X" }, numbers.Keys);
            Assert.Equal(new[] { 1, 2, 3 }, numbers["51C"]);
            Assert.Empty(numbers["51X"]);
        }

        [Fact]
        public void PointConfigRulesForReversedRangesOrderAndBlankInput()
        {
            Dictionary<int, List<string>> types;
            Dictionary<string, List<int>> numbers;

            // The assertions expect the last mention of a type for one equipment to decide its
            // numbers: C3_1 then C5 leaves [5], X3 then X leaves none, and X then X3 leaves [3].
            GWUserLibCommon.GetDicOfCeDianConfig("7(C3_1,X3,X)+8(X,X3)+7(C5)", out types, out numbers);
            Assert.Equal(new[] { 5 }, numbers["7C"]);
            Assert.Empty(numbers["7X"]);
            Assert.Equal(new[] { 3 }, numbers["8X"]);

            GWUserLibCommon.GetDicOfCeDianConfig(" ", out types, out numbers);
            Assert.Empty(types);
            Assert.Empty(numbers);
        }

        [Fact]
        public void SnapshotCategoriesAreTheShownRowsInIdOrder()
        {
            string insert = "INSERT INTO GWSnapshotConfig (ID, SnapshotName, SnapshotLevelMin, SnapshotLevelMax, IconRes, IsShow) VALUES ($p0, $p1, $p2, $p3, $p4, $p5)";
            TestDataCenter.Execute(insert, 4, "Notice", 1, 2, "notice.png", 1);
            TestDataCenter.Execute(insert, 1, "Alarm", 3, 8, "alarm.png", 1);
            // IsShow 0 keeps row 2 out, and row 3, whose levels are 10002, stays out until
            // IsZCGLSupported is set. Keys come back in ID order even though row 4 is inserted
            // first.
            TestDataCenter.Execute(insert, 2, "Hidden", 9, 9, "x.png", 0);
            TestDataCenter.Execute(insert, 3, "Assets", 10002, 10002, "asset.png", 1);
            try
            {
                Assert.Equal(new[] { 1, 4 }, GWUserLibCommon.DicEvtConfigs.Keys);
                var alarm = GWUserLibCommon.DicEvtConfigs[1];
                Assert.Equal(new object[] { 1, "Alarm", 3, 8, "alarm.png" }, new object[] { alarm.ID, alarm.Name, alarm.LevelMin, alarm.LevelMax, alarm.IconRes });

                DataCenter.DataCenter.proxy.IsZCGLSupported = true;
                Assert.Equal(new[] { 1, 3, 4 }, GWUserLibCommon.DicEvtConfigs.Keys);
            }
            finally
            {
                // Resetting the flag and emptying the table here keeps the shared static state as
                // the other tests expect it, even when an assertion fails.
                DataCenter.DataCenter.proxy.IsZCGLSupported = false;
                TestDataCenter.Execute("DELETE FROM GWSnapshotConfig");
            }
        }
    }
}
