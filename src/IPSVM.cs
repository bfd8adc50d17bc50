/*
 * Paging contract for a list view model: page size, whether paging runs at the server, loading the
 * first page, sorting, refreshing after items are added or deleted, clearing items and releasing
 * resources.
 */
namespace AlarmCenter.GWUserControlLibrary
{
    public interface IPSVM
    {
        int ItemsPerPage { get; set; }

        bool PagingAtServer { get; set; }

        void DisposeResources();

        void RefreshPageItems();

        void InitWithFirstPage();

        void Sort(string sortField, bool sortAscd);

        void RefreshAfterAddItem(string sortCol, bool bAsc);

        void RefreshAfterAddItem();

        void RefreshAfterDeleteItems(int N = 1);

        void ClearPageItems();
    }
}
