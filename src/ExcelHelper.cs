using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ClosedXML.Excel;

namespace AlarmCenter.GWUserControlLibrary
{
    public class ExcelHelper
    {
        /// <summary>
        /// Writes a header row of column names, then the rows. Null columnIndexes means every
        /// column; otherwise the listed columns in the order given. Returns false, after logging,
        /// where the file can't be written.
        /// </summary>
        public bool SaveToExcel(string fileName, DataTable table, List<int> columnIndexes)
        {
            try
            {
                var columns = columnIndexes ?? Enumerable.Range(0, table.Columns.Count).ToList();
                using (var workbook = new XLWorkbook())
                {
                    var sheet = workbook.Worksheets.Add("Sheet1");
                    for (int c = 0; c < columns.Count; c++)
                    {
                        sheet.Cell(1, c + 1).Value = table.Columns[columns[c]].ColumnName;
                        for (int r = 0; r < table.Rows.Count; r++)
                        {
                            sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(table.Rows[r][columns[c]]);
                        }
                    }
                    workbook.SaveAs(fileName);
                }
                return true;
            }
            catch (Exception e)
            {
                DataCenter.DataCenter.WriteLogFile("Excel export failed: " + e.Message);
                return false;
            }
        }
    }
}
