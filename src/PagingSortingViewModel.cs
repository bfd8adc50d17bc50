using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// Fetches one page: start is the index of its first item and may be moved back to 0 when it
    /// lies past the end. PSEDataGridUC.GetPageDataRowViews has this form.
    /// </summary>
    public delegate ObservableCollection<T> GetPageDelegate<T>(ref int start, int itemCount, string sortColumn, bool ascending,
        out int totalItems, out int totalPages, bool pagingAtServer);

    /// <summary>
    /// The page shown by PSEDataGridUC, its sort, its counts and the commands of its paging bar.
    /// </summary>
    public class PagingSortingViewModel<T> : IPSVM, INotifyPropertyChanged
    {
        private GetPageDelegate<T> getPage;
        private string sortColumn;
        private bool sortAscending;
        private ObservableCollection<T> pageItems = new ObservableCollection<T>();
        private int itemsPerPage = 50;
        private int currentPage = 1;
        private int totalPages;
        private int totalItems;

        public PagingSortingViewModel(string sortColumn, bool ascending, GetPageDelegate<T> getPage)
        {
            this.sortColumn = sortColumn;
            this.sortAscending = ascending;
            this.getPage = getPage;
            FirstPageCommand = new RelayCommand(p => ShowPage(1));
            PreviousPageCommand = new RelayCommand(p => ShowPage(CurrentPage - 1));
            NextPageCommand = new RelayCommand(p => ShowPage(CurrentPage + 1));
            LastPageCommand = new RelayCommand(p => ShowPage(TotalPages));
            ItemsPerPageCommand = new RelayCommand(SetItemsPerPage);
            SkipToPageCommand = new RelayCommand(SkipToPage);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each fetch brings a new collection, so the grid's binding sees a new value every time.
        /// </summary>
        public ObservableCollection<T> PageItems
        {
            get { return pageItems; }
            private set { pageItems = value; OnPropertyChanged("PageItems"); }
        }

        public int ItemsPerPage
        {
            get { return itemsPerPage; }
            set { itemsPerPage = value; OnPropertyChanged("ItemsPerPage"); }
        }

        public bool PagingAtServer { get; set; }

        public int CurrentPage
        {
            get { return currentPage; }
            private set { currentPage = value; OnPropertyChanged("CurrentPage"); }
        }

        public int TotalPages
        {
            get { return totalPages; }
            private set { totalPages = value; OnPropertyChanged("TotalPages"); }
        }

        public int TotalItems
        {
            get { return totalItems; }
            private set { totalItems = value; OnPropertyChanged("TotalItems"); }
        }

        public ICommand FirstPageCommand { get; private set; }

        public ICommand PreviousPageCommand { get; private set; }

        public ICommand NextPageCommand { get; private set; }

        public ICommand LastPageCommand { get; private set; }

        /// <summary>
        /// Takes the text of the items-per-page box.
        /// </summary>
        public ICommand ItemsPerPageCommand { get; private set; }

        /// <summary>
        /// Takes the text of the skip-to-page box.
        /// </summary>
        public ICommand SkipToPageCommand { get; private set; }

        public void InitWithFirstPage()
        {
            CurrentPage = 1;
            RefreshPageItems();
        }

        public void RefreshPageItems()
        {
            int start = (CurrentPage - 1) * ItemsPerPage;
            int items, pages;
            var page = getPage(ref start, ItemsPerPage, sortColumn, sortAscending, out items, out pages, PagingAtServer);
            TotalItems = items;
            TotalPages = pages;
            CurrentPage = start / ItemsPerPage + 1;
            PageItems = page;
        }

        public void Sort(string sortField, bool sortAscd)
        {
            sortColumn = sortField;
            sortAscending = sortAscd;
            InitWithFirstPage();
        }

        public void RefreshAfterAddItem(string sortCol, bool bAsc)
        {
            sortColumn = sortCol;
            sortAscending = bAsc;
            RefreshPageItems();
        }

        public void RefreshAfterAddItem()
        {
            RefreshPageItems();
        }

        /// <summary>
        /// When the N deleted items were all that the page shown held, the page before it is shown.
        /// </summary>
        public void RefreshAfterDeleteItems(int N = 1)
        {
            if (CurrentPage > 1 && PageItems.Count <= N)
            {
                CurrentPage--;
            }
            RefreshPageItems();
        }

        public void ClearPageItems()
        {
            PageItems = new ObservableCollection<T>();
            TotalItems = 0;
            TotalPages = 0;
            CurrentPage = 1;
        }

        public void DisposeResources()
        {
            ClearPageItems();
            getPage = null;
        }

        /// <summary>
        /// A page outside 1..TotalPages changes nothing.
        /// </summary>
        private void ShowPage(int page)
        {
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                RefreshPageItems();
            }
        }

        private void SetItemsPerPage(object text)
        {
            int count;
            if (int.TryParse(text as string, out count) && count > 0)
            {
                ItemsPerPage = count;
                InitWithFirstPage();
            }
        }

        private void SkipToPage(object text)
        {
            int page;
            if (int.TryParse(text as string, out page))
            {
                ShowPage(page);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
