using System;
using System.Globalization;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// SQL for paging at the server. ROW_NUMBER() OVER (ORDER BY ...) is read by SQL Server and
    /// SQLite alike.
    /// </summary>
    public static class PagingHelper
    {
        public static string CreateCountingSql(string select)
        {
            return string.Format("SELECT COUNT(*) FROM ({0}) AS CountedRows", select);
        }

        /// <summary>
        /// The rows of the 1-based page in the given order. The proxy takes SQL text only, so the
        /// two row bounds, integers computed here, are written into the text.
        /// </summary>
        public static string CreatePagingSql(int totalItems, int itemsPerPage, int page, string select, string orderBy)
        {
            int firstRow = (page - 1) * itemsPerPage + 1;
            int lastRow = Math.Min(page * itemsPerPage, totalItems);
            return string.Format(CultureInfo.InvariantCulture,
                "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY {0}) AS RowNum, PagedRows.* FROM ({1}) AS PagedRows) AS NumberedRows WHERE RowNum BETWEEN {2} AND {3} ORDER BY RowNum",
                orderBy, select, firstRow, lastRow);
        }
    }
}
