/*
 * Builds check trees with FooViewModel.CreateTreeSourceFromDataTable from rows whose path column
 * names their ancestor nodes, split by %. It then checks how checking a node spreads up and down
 * the tree. The equipment tests build GWEquipTreeItemViewModel trees by hand and call Initialize
 * on the root, which sets each parent's EquipItemState and EquipBuFang from its children.
 */
using System.Data;
using System.Linq;
using AlarmCenter.Core;
using Xunit;

namespace AlarmCenter.GWUserControlLibrary.Tests
{
    public class TreeViewModelTests
    {
        /// <summary>
        /// Leaves a and b under A%B, c under A%C, and d with a blank path.
        /// </summary>
        static DataTable CheckTreeTable()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Path");
            table.Rows.Add("a", "A%B");
            table.Rows.Add("b", "A%B");
            table.Rows.Add("c", "A%C");
            table.Rows.Add("d", " ");
            return table;
        }

        [Fact]
        public void CheckTreeIsBuiltFromThePathsOfTheRows()
        {
            var table = CheckTreeTable();
            // Path A%B puts a leaf under B under A. The blank-path row d adds no root of its own,
            // since only one root comes back.
            var roots = FooViewModel.CreateTreeSourceFromDataTable(table, "Name", "Path");

            var root = Assert.Single(roots);
            Assert.Equal(new[] { "B", "C" }, root.Children.Select(n => n.Name));
            var b = root.Children[0];
            Assert.Equal(new[] { "a", "b" }, b.Children.Select(n => n.Name));
            // Each leaf keeps its source DataRow in tag as the same object.
            Assert.Same(table.Rows[1], b.Children[1].tag);
        }

        [Fact]
        public void CheckingLeavesAndParentsUpdatesTheTree()
        {
            var root = FooViewModel.CreateTreeSourceFromDataTable(CheckTreeTable(), "Name", "Path")[0];
            var b = root.Children[0];

            // One checked leaf out of two leaves B and A indeterminate (null), and checking the
            // second one makes B true.
            b.Children[0].IsChecked = true;
            Assert.Null(b.IsChecked);
            Assert.Null(root.IsChecked);
            b.Children[1].IsChecked = true;
            Assert.True(b.IsChecked);

            // Checking the root reaches every node below it, down to c under C, and clearing the
            // root clears them again.
            root.IsChecked = true;
            Assert.True(root.Children[1].Children[0].IsChecked);
            root.IsChecked = false;
            Assert.All(b.Children, n => Assert.False(n.IsChecked));
        }

        /// <summary>
        /// Two OK children stay OK, OK with Notice gives the parent Alarm, and OK with Offline
        /// gives Offline. The root above the single parent ends with the same state and
        /// EquipBuFang.
        /// </summary>
        [Theory]
        [InlineData(EquipState.OK, EquipState.OK, true, EquipState.OK)]
        [InlineData(EquipState.OK, EquipState.Notice, false, EquipState.Alarm)]
        [InlineData(EquipState.OK, EquipState.Offline, false, EquipState.Offline)]
        public void EquipTreeParentTakesItsStateFromItsChildren(EquipState first, EquipState second, bool armed, EquipState expected)
        {
            var parent = new GWEquipTreeItemViewModel("group", "", false);
            foreach (var state in new[] { first, second })
            {
                parent.Children.Add(new GWEquipTreeItemViewModel("equip", "", false) { EquipItemState = state, EquipBuFang = armed });
            }
            var root = new GWEquipTreeItemViewModel("root", "", false);
            root.Children.Add(parent);

            root.Initialize();

            Assert.Equal(expected, parent.EquipItemState);
            Assert.Equal(expected, root.EquipItemState);
            Assert.Equal(armed, parent.EquipBuFang);
            Assert.Equal(armed, root.EquipBuFang);
        }

        [Fact]
        public void EquipTreeInitializeWalksANodeMadeWithoutArguments()
        {
            var root = new GWEquipTreeItemViewModel("root", "", false);
            // Initialize still walks a node made with the parameterless constructor, and that
            // node's state and EquipBuFang set the root's values.
            root.Children.Add(new GWEquipTreeItemViewModel { EquipItemState = EquipState.Offline, EquipBuFang = false });

            root.Initialize();

            Assert.Equal(EquipState.Offline, root.EquipItemState);
            Assert.Equal(false, root.EquipBuFang);
        }
    }
}
