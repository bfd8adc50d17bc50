/*
 * A WPF control wraps a DataGrid with paging, sorting and Excel export, drawing rows either from
 * an in-memory DataTable or from SQL run through the data proxy. On the first Loaded it places the
 * grid in gridMain and binds ItemsSource to PageItems. It reads the one column that already has a
 * SortDirection and builds a PagingSortingViewModel as DataContext, handing it GetPageDataRowViews
 * as the page-fetching callback. Header clicks are intercepted and forwarded to that view model,
 * and the sort arrow is put back after every ItemsSource update. PagingAtServer, ItemsPerPage and
 * the grid's columns are copied once at that point, so they must be set before Loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using AlarmCenter.DataCenter;
using System.Collections.ObjectModel;
using AlarmCenter.GWWpfCustomControlLibrary;
using ICSharpCode.Core;


namespace AlarmCenter.GWUserControlLibrary
{

    /// <summary>
    /// Interaction logic for PSEDataGridUC.xaml
    /// </summary>
    public partial class PSEDataGridUC : GWUserContentControl
    {
        /// <summary>
        /// Created by InitDataGridSortColumn and also set as DataContext, so the PageItems binding
        /// reads from it; null until the control has loaded.
        /// </summary>
        private IPSVM psVM;
        /// <summary>
        /// Remembered sort column and direction, written back to the column on TargetUpdated and
        /// when a non-sortable column is clicked.
        /// </summary>
        DataGridColumn currentSortColumn;
        ListSortDirection currentSortDirection;
        ExcelHelper _excelHelper;
        /// <summary>
        /// These flags keep initialisation to a single run even when Loaded fires again after the
        /// control is re-added to the visual tree.
        /// </summary>
        private bool bInitPSDataGrid = false;
        private bool bInitDataGridSortColumn = false;

        /// <summary>
        /// Copied into the view model only during InitDataGridSortColumn; later changes here do not
        /// reach it.
        /// </summary>
        public int ItemsPerPage = 50;
        /// <summary>
        /// Base SELECT used in server mode both for the row count and for each page query.
        /// </summary>
        public String SqlSelectTotalItems;
        /// <summary>
        /// Appended as an ascending secondary key in server mode so rows with equal primary sort
        /// values get a fixed order across pages.
        /// </summary>
        public string UniqSortColumn { get; set; }
        public bool PagingAtServer { get; set; }
        /// <summary>
        /// When set, rows are numbered in their header; SetRowHeaderWith false lets the header
        /// width size itself.
        /// </summary>
        public bool ShowIndexInRowHeader { get; set; }
        public bool SetRowHeaderWith { get; set; }

        /// <summary>
        /// The column list is carried as the export button's CommandParameter, so it reaches
        /// ExportCmdExecute as its param. Null means no column list is passed.
        /// </summary>
        public List<int> Datatable2ExcelColumnIndexes
        {
            get { return btnToExcel.CommandParameter as List<int>; }
            set { btnToExcel.CommandParameter = value; }
        }

        public PSEDataGridUC()
        {
            InitializeComponent();
            // In the designer, or when the proxy is not ready, the XAML texts stay as they are.
            if (!DesignerProperties.GetIsInDesignMode(this) && DataCenter.DataCenter.ProxyIsOk)
            {
                PSEDataGridResourcesLocalization();
            }
            // A null grid here makes InitPSDataGridInMainGrid create one; a caller may assign its
            // own grid, with columns, before Loaded.
            PSDataGrid = null;
            DtSource = null;
            Loaded += PagingSortingDataGrid_Loaded;
            _excelHelper = new ExcelHelper();
            this.ExportExcelCmd = new RelayCommand(ExportCmdExecute, ExportCmdCanExecute);
            this.btnToExcel.Command = ExportExcelCmd;
            // No column list by default, so ExportCmdExecute receives null until
            // Datatable2ExcelColumnIndexes is set.
            this.btnToExcel.CommandParameter = null;
        }

        private void PSEDataGridResourcesLocalization()
        {
            this.btnFirstPage.ToolTip = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.FirtPage");
            this.btnPrePage.ToolTip = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.PrePage");
            this.btnNextPage.ToolTip = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.NextPage");
            this.btnLastPage.ToolTip = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.LastPage");
            this.txThe.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txThe");
            this.txPage.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txPage");
            this.txTotalPage.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txTotal");
            this.txPage2.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txPages");
            this.txTotalItem.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txTotal");
            this.txItem.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txItems");
            this.txEachPage.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txEachPage");
            this.txItem2.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txItems");
            this.btnItemsPerPage.Content = ResourceService.GetString("AlarmCenter.UI.Button.OK");
            this.txJumpTo.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txJumpTo");
            this.txPage3.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.txPage");
            this.btnSkipToPage.Content = ResourceService.GetString("AlarmCenter.UI.Button.OK");
            this.btnToExcel.ToolTip = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.Export2Excel");

        }

        public void DisposeResources()
        {
            if (DtSource != null)
            {
                DtSource.Clear();
                DtSource.Dispose();
                // Assigning null fires OnDtSourceUpdate; in client mode that refreshes the view
                // model, and GetPageDataRowViews then returns an empty page.
                DtSource = null;
            }
            if (psVM != null)
            {
                psVM.DisposeResources();
            }
            if (PSDataGrid != null)
            {
                PSDataGrid.ItemsSource = null;
            }
            if (_excelHelper != null)
            {
                _excelHelper = null;
            }
        }

        public void DisposeWhenDtSourceToUpDate()
        {
            if (DtSource != null)
            {
                DtSource.Clear();
                DtSource.Dispose();
                DtSource = null;
            }
            // Clears the view model's page after the table has been released, ready for a new
            // DtSource.
            psVM.ClearPageItems();
        }

        public PagingSortingViewModel<DataRowView> ViewModel
        {
            get
            {
                // Null before the view model exists or when psVM holds some other IPSVM
                // implementation.
                return psVM as PagingSortingViewModel<DataRowView>;
            }
        }

        public IPSVM PSVM
        {
            get { return psVM; }
        }

        public void RefreshPageItems()
        {
            if (psVM != null)
            {
                psVM.RefreshPageItems();
            }
        }

        public ICommand ExportExcelCmd { get; set; }

        // DependencyProperty
        public DataGrid PSDataGrid
        {
            get { return (DataGrid)GetValue(PSDataGridProperty); }
            set { SetValue(PSDataGridProperty, value); }
        }

        private static readonly DependencyProperty PSDataGridProperty
            = DependencyProperty.Register("PSDataGrid", typeof(DataGrid), typeof(PSEDataGridUC),
                new PropertyMetadata(null));

        /// <summary>
        /// if database content changed, update the page items
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnDtSourceUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // In server mode pages come from SQL, so replacing the table does not trigger a
            // refresh.
            var psdg = d as PSEDataGridUC;
            if (psdg != null && !psdg.PagingAtServer)
            {
                psdg.RefreshPageItems();
            }
        }

        public static readonly DependencyProperty DtSourceProperty =
          DependencyProperty.Register("DtSource", typeof(DataTable), typeof(PSEDataGridUC), new PropertyMetadata(null, OnDtSourceUpdate));

        public DataTable DtSource
        {
            get { return (DataTable)GetValue(DtSourceProperty); }
            set { SetValue(DtSourceProperty, value); }
        }

        public static readonly DependencyProperty CanToExcelProperty =
          DependencyProperty.Register("CanToExcel", typeof(bool), typeof(PSEDataGridUC), new PropertyMetadata(true));

        /// <summary>
        /// 获取或设置 PSEDataGrid 是否显示导出excel按钮
        /// </summary>
        public bool CanToExcel
        {
            get { return (bool)GetValue(CanToExcelProperty); }
            set { SetValue(CanToExcelProperty, value); }
        }


        void InitPSDataGridInMainGrid()
        {
            bInitPSDataGrid = true;
            if (PSDataGrid == null)
            {
                PSDataGrid = new DataGrid();
             }
            // The path resolves against DataContext, the view model. NotifyOnTargetUpdated makes
            // each ItemsSource update raise TargetUpdated, which restores the sort arrow.
            Binding itemsourceBinding = new Binding("PageItems") { NotifyOnTargetUpdated = true };
            PSDataGrid.SetBinding(DataGrid.ItemsSourceProperty, itemsourceBinding);
            Grid.SetColumn(PSDataGrid, 0);
            Grid.SetRow(PSDataGrid, 0);
            gridMain.Children.Add(PSDataGrid);
            if (ShowIndexInRowHeader)
            {
                if (!SetRowHeaderWith) { PSDataGrid.RowHeaderWidth = Double.NaN; }
                PSDataGrid.LoadingRow += PSDataGrid_LoadingRow;
            }
            if (!CanToExcel)
                this.btnToExcel.Visibility = System.Windows.Visibility.Collapsed;
            else this.btnToExcel.Visibility = System.Windows.Visibility.Visible;
            // Must run after the grid exists and before sorting is hooked, because it creates the
            // view model that PSDataGrid_Sorting calls.
            if(!bInitDataGridSortColumn) InitDataGridSortColumn(PSDataGrid);
            PSDataGrid.Sorting += PSDataGrid_Sorting;
            PSDataGrid.TargetUpdated += PSDataGrid_TargetUpdated;
        }

        void PSDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based and counts within the current page only, so numbering
            // restarts at 1 on every page.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void InitDataGridSortColumn(DataGrid dg)
        {
            bInitDataGridSortColumn = true;
            // Single requires exactly one column with a preset SortDirection; none or several make
            // it throw InvalidOperationException.
            this.currentSortColumn = dg.Columns.Where(c => c.SortDirection != null).Single();
            this.currentSortDirection = currentSortColumn.SortDirection.Value;
            var initsortColumn = currentSortColumn.SortMemberPath;
            var initsortAscending = currentSortDirection == ListSortDirection.Ascending;
            this.psVM = new PagingSortingViewModel<DataRowView>(initsortColumn, initsortAscending, GetPageDataRowViews);
            this.psVM.PagingAtServer = PagingAtServer;
            this.psVM.ItemsPerPage = ItemsPerPage;
            this.DataContext = this.psVM;
        }

        /// <summary>
        /// The view model calls this for every page; start is passed by ref because it may be reset
        /// to 0 when it lies past the last row.
        /// </summary>
        public ObservableCollection<DataRowView> GetPageDataRowViews(ref int start,
            int itemCount, string sortColumn, bool ascending,
            out int totalItems, out int totalPages, bool pagingAtServer = false)
        {
            DataTable dt;
            if (!pagingAtServer)
            {
                dt = DtSource;
                if (dt == null)
                {
                    totalItems = 0;
                    totalPages = 0;
                    start = 0;
                    return new ObservableCollection<DataRowView>();
                }
                totalItems = dt.DefaultView.Count;
                // Ceiling division: 120 rows at 50 per page give 3 pages, and 100 rows give 2.
                totalPages = totalItems % itemCount == 0 ? totalItems / itemCount : totalItems / itemCount + 1;
                String sortExpression;
                // An unknown or empty column makes DataView.Sort throw; the exception is ignored
                // and the view keeps its previous order.
                try
                {
                    sortExpression = sortColumn + (ascending ? " asc" : " desc");
                    dt.DefaultView.Sort = sortExpression;
                }
                catch (System.SystemException)
                {
                }
                var rowViews = new ObservableCollection<DataRowView>();
                // Falls back to the first page when start is beyond the data, for example after
                // the table shrank.
                if (start >= totalItems) start = 0;
                // With start 100, itemCount 50 and 120 rows, rows 100 to 119 are copied, so the
                // last page holds 20.
                for (int i = start; i < start + itemCount && i < totalItems; ++i)
                {
                    rowViews.Add(dt.DefaultView[i]);
                }
                return rowViews;
            }
            else
            {
                // Server mode: one query counts all rows, another fetches only the current page in
                // the requested order.
                var countingSql = PagingHelper.CreateCountingSql(SqlSelectTotalItems);
                String sqlOrderBy = sortColumn + (ascending ? " ASC" : " DESC");
                if (!String.IsNullOrWhiteSpace(UniqSortColumn) && sortColumn != UniqSortColumn)
                {
                    sqlOrderBy += string.Format(",{0} ASC", UniqSortColumn);
                }
                totalItems = Convert.ToInt32(DataCenter.DataCenter.db_proxy.GetObjectFromSQL(countingSql));
                // Same ceiling as client mode: (120 + 49) / 50 = 3.
                totalPages = (totalItems + itemCount - 1) / itemCount;
                if (start >= totalItems) start = 0;
                // Turns the row offset into a 1-based page number: start 0 gives 1, start 50 gives
                // 2 and start 100 gives (149 / 50) + 1 = 3.
                var current_page = (start + itemCount - 1) / itemCount + 1;
                var pagingSql = PagingHelper.CreatePagingSql(totalItems, itemCount, current_page, SqlSelectTotalItems, sqlOrderBy);
                dt = DataCenter.DataCenter.db_proxy.GetDataTableFromSQL(pagingSql);
                var lvo = new ObservableCollection<DataRowView>();
                // A null or empty result yields an empty page, not an error.
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRowView v in dt.DefaultView)
                    {
                        lvo.Add(v);
                    }
                }
                return lvo;
            }
        }

        bool ExportCmdCanExecute(object param)
        {
            // Export stays disabled while DtSource is null or empty, which includes server mode
            // when no table has been assigned.
            if (this.DtSource != null && DtSource.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        void ExportCmdExecute(object param)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog() { Filter = "Excel (*.XLSX)|*.xlsx" };
            List<int> columns = param as List<int>;
            // ShowDialog returns false when the dialog is cancelled, so nothing is written then.
            if (sfd.ShowDialog().Value)
            {
                // Exports the whole DtSource, not only the visible page, passing the command
                // parameter's column list, which is null when none was set.
                if (_excelHelper.SaveToExcel(sfd.FileName, this.DtSource, columns))
                {
                    DataCenter.DataCenter.ShowInfoDialog(ResourceService.GetString("AlarmCenter.UI.Button.OK"),
                        ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.MsgExportExcelOK"),
                        ResourceService.GetString("AlarmCenter.UI.Remind"));
                }
                else
                {
                    DataCenter.DataCenter.ShowInfoDialog(ResourceService.GetString("AlarmCenter.UI.Button.OK"),
                        ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.PSEDataGrid.MsgExportExcelError"),
                        ResourceService.GetString("AlarmCenter.UI.Remind"));
                }
            }
        }

        void PagingSortingDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!bInitPSDataGrid) InitPSDataGridInMainGrid();
        }

        void PSDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (!bInitDataGridSortColumn) InitDataGridSortColumn(dg);
        }

        void PSDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's own in-memory sort; the view model
            // re-sorts and refetches instead.
            e.Handled = true;
            string sortColumn = e.Column.SortMemberPath;
            // A column without SortMemberPath cannot be sorted; the click is ignored and the arrow
            // on the current column is restored.
            if (string.IsNullOrWhiteSpace(sortColumn))
            {
                if (currentSortColumn != null)
                {
                    currentSortColumn.SortDirection = currentSortDirection;
                }
                return;
            }
            // Toggles the direction: a column with no arrow or a descending one becomes ascending,
            // and an ascending one becomes descending.
            var sortDirection = e.Column.SortDirection != ListSortDirection.Ascending ?
                ListSortDirection.Ascending : ListSortDirection.Descending;
            var sortAscending = sortDirection == ListSortDirection.Ascending;

            // Clears the old arrow first so only one column shows one; when the same column is
            // clicked again, the next line sets it anew.
            currentSortColumn.SortDirection = null;
            e.Column.SortDirection = sortDirection;
            this.currentSortColumn = e.Column;
            this.currentSortDirection = sortDirection;

            // The view model then fetches pages again through GetPageDataRowViews with the new
            // sort column and direction.
            this.psVM.Sort(sortColumn, sortAscending);
        }

        void PSDataGrid_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs after each ItemsSource update so the stored direction is shown on the current
            // column again.
            if (currentSortColumn != null)
            {
                currentSortColumn.SortDirection = currentSortDirection;
            }
        }
    }
}
