/*
 * Drives PagingSortingViewModel through its commands over a seven-row in-memory table shown three
 * rows per page. It also checks PagingHelper's counting and paging SQL on the SQLite database and
 * ExcelHelper's column-picking export. The view model calls GetPage for each page, passing the
 * start row, page size and sort, and reports the totals it gets back as TotalItems and TotalPages.
 * InitWithFirstPage in the constructor loads the first page, so each test starts on rows 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace AlarmCenter.GWUserControlLibrary.Tests
{
    /// <summary>
    /// PSEDataGridUC hands its paging to PagingSortingViewModel, its server paging SQL to
    /// PagingHelper and the db_proxy, and its export to ExcelHelper.
    /// </summary>
    public class PagingTests
    {
        readonly DataTable table = new DataTable();
        readonly PagingSortingViewModel<DataRowView> viewModel;
        readonly IPSVM psvm;

        public PagingTests()
        {
            TestDataCenter.EnsureDatabase();
            table.Columns.Add("Id", typeof(int));
            for (int i = 1; i <= 7; i++) table.Rows.Add(i);
            // With Id ascending and 3 per page, 7 rows give the pages [1,2,3], [4,5,6] and [7].
            viewModel = new PagingSortingViewModel<DataRowView>("Id", true, GetPage) { ItemsPerPage = 3 };
            psvm = viewModel;
            psvm.InitWithFirstPage();
        }

        /// <summary>
        /// In memory, as PSEDataGridUC.GetPageDataRowViews pages its DtSource.
        /// </summary>
        ObservableCollection<DataRowView> GetPage(ref int start, int itemCount, string sortColumn, bool ascending,
            out int totalItems, out int totalPages, bool pagingAtServer)
        {
            table.DefaultView.Sort = sortColumn + (ascending ? " asc" : " desc");
            totalItems = table.DefaultView.Count;
            // This rounds up: (7 + 3 - 1) / 3 = 3 pages, and with 5 per page (7 + 4) / 5 = 2.
            totalPages = (totalItems + itemCount - 1) / itemCount;
            // start is a ref parameter, so resetting a start past the last row to 0 also hands row
            // 0 back to the caller.
            if (start >= totalItems) start = 0;
            var rows = new ObservableCollection<DataRowView>();
            for (int i = start; i < start + itemCount && i < totalItems; i++) rows.Add(table.DefaultView[i]);
            return rows;
        }

        int[] Shown()
        {
            return viewModel.PageItems.Select(r => (int)r["Id"]).ToArray();
        }

        [Fact]
        public void PagingCommandsStayWithinThePages()
        {
            Assert.Equal(new[] { 1, 2, 3 }, Shown());
            Assert.Equal(3, viewModel.TotalPages);
            Assert.Equal(7, viewModel.TotalItems);

            viewModel.NextPageCommand.Execute(null);
            Assert.Equal(new[] { 4, 5, 6 }, Shown());
            viewModel.LastPageCommand.Execute(null);
            // Next on the last page leaves the page at 3, just as Previous on page one later
            // leaves it at 1.
            viewModel.NextPageCommand.Execute(null);
            Assert.Equal(3, viewModel.CurrentPage);
            Assert.Equal(new[] { 7 }, Shown());

            viewModel.PreviousPageCommand.Execute(null);
            Assert.Equal(2, viewModel.CurrentPage);
            viewModel.FirstPageCommand.Execute(null);
            viewModel.PreviousPageCommand.Execute(null);
            Assert.Equal(1, viewModel.CurrentPage);
            Assert.Equal(new[] { 1, 2, 3 }, Shown());
        }

        [Fact]
        public void PageTextThatIsNoPageChangesNothing()
        {
            viewModel.NextPageCommand.Execute(null);
            // Empty, non-numeric and zero text go to both commands, and then page 4 of 3 is tried.
            // None of them may move the page or change the page size.
            foreach (var text in new[] { "", "x", "0" })
            {
                viewModel.SkipToPageCommand.Execute(text);
                viewModel.ItemsPerPageCommand.Execute(text);
            }
            viewModel.SkipToPageCommand.Execute("4");
            Assert.Equal(2, viewModel.CurrentPage);
            Assert.Equal(3, viewModel.ItemsPerPage);

            viewModel.SkipToPageCommand.Execute("3");
            Assert.Equal(new[] { 7 }, Shown());
            // Changing the page size on page 3 returns to page 1 instead of keeping the page
            // number, and 7 rows at 5 per page make 2 pages.
            viewModel.ItemsPerPageCommand.Execute("5");
            Assert.Equal(1, viewModel.CurrentPage);
            Assert.Equal(2, viewModel.TotalPages);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Shown());
        }

        [Fact]
        public void SortShowsPageOneAndDeletingTheLastPageShowsThePageBefore()
        {
            viewModel.LastPageCommand.Execute(null);
            // A descending sort requested on page 3 still goes back to page 1, which now holds the
            // highest ids.
            psvm.Sort("Id", false);
            Assert.Equal(1, viewModel.CurrentPage);
            Assert.Equal(new[] { 7, 6, 5 }, Shown());

            viewModel.LastPageCommand.Execute(null);
            // Rows[0] is Id 1, the only row on page 3 of the descending order. Deleting it drops
            // it from DefaultView, which leaves 6 rows in 2 pages, so the view model falls back to
            // the page before.
            table.Rows[0].Delete();
            psvm.RefreshAfterDeleteItems();
            Assert.Equal(2, viewModel.CurrentPage);
            Assert.Equal(2, viewModel.TotalPages);
            Assert.Equal(new[] { 4, 3, 2 }, Shown());
        }

        [Fact]
        public void ServerPagingSqlCountsAndPagesInTheGivenOrder()
        {
            for (int i = 1; i <= 7; i++)
            {
                // Set names run from "set b" for set 1 to "set h" for set 7, because the loop adds
                // i, starting at 1, to 'a'.
                TestDataCenter.Execute("INSERT INTO SetParm (equip_no, set_no, set_nm) VALUES ($p0, $p1, $p2)", 99, i, "set " + (char)('a' + i));
            }
            try
            {
                string select = "SELECT [set_no], [set_nm] FROM [SetParm]";
                var db = DataCenter.DataCenter.db_proxy;
                int total = Convert.ToInt32(db.GetObjectFromSQL(PagingHelper.CreateCountingSql(select)));
                Assert.Equal(7, total);

                // Sorted by set_nm descending, "set b" is the seventh of seven rows, so the page
                // requested here holds that row alone.
                var page = db.GetDataTableFromSQL(PagingHelper.CreatePagingSql(total, 3, 3, select, "set_nm DESC"));
                Assert.Equal(1, page.Rows.Count);
                Assert.Equal("set b", page.Rows[0]["set_nm"]);
            }
            finally
            {
                TestDataCenter.Execute("DELETE FROM SetParm");
            }
        }

        [Fact]
        public void ExportWritesTheListedColumnsInTheirOrder()
        {
            var data = new DataTable();
            data.Columns.Add("A");
            data.Columns.Add("B");
            data.Columns.Add("C");
            data.Rows.Add("a1", "b1", "c1");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            var excel = new ExcelHelper();

            // Column indexes 2 and 0 pick C, then A, so the sheet holds just those two columns in
            // that order, with headers in row 1 and values in row 2.
            Assert.True(excel.SaveToExcel(file, data, new List<int> { 2, 0 }));
            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheets.First();
                Assert.Equal(new[] { "C", "A", "c1", "a1", "" }, new[] { sheet.Cell(1, 1), sheet.Cell(1, 2), sheet.Cell(2, 1), sheet.Cell(2, 2), sheet.Cell(1, 3) }.Select(c => c.GetString()));
            }
            // A path under a file can't be written.
            Assert.False(excel.SaveToExcel(Path.Combine(file, "x.xlsx"), data, null));
            File.Delete(file);
        }
    }
}
