// Stand-in for the host program's GWWpfCustomControlLibrary: the base controls, the page contract,
// the page factory and the page window that the library builds on. Plain WPF, no styling.
using System.Windows;
using System.Windows.Controls;

namespace AlarmCenter.GWWpfCustomControlLibrary
{
    /// <summary>
    /// Base class of the library's user controls.
    /// </summary>
    public class GWUserContentControl : UserControl
    {
    }

    /// <summary>
    /// A page that the host shows, addresses by its id and hands requests to.
    /// </summary>
    public interface IGWPageContent
    {
        string EPID_AMID { get; set; }

        void DoAttach(string plStr);

        void Dispose();
    }

    public class GWPageContentControl : UserControl, IGWPageContent
    {
        public string EPID_AMID { get; set; }

        public string HeaderText { get; set; }

        public virtual void DoAttach(string plStr)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// The host's page factory. The host builds the page configured under the id; here the page is
    /// empty and carries the id.
    /// </summary>
    public static class GWPageViewContent
    {
        public static IGWPageContent ConstructGWPageContent(string pageId)
        {
            return new GWPageContentControl { EPID_AMID = pageId, HeaderText = pageId };
        }
    }

    public class GWPageWindow : Window
    {
        public GWPageWindow(string viewName)
        {
            Title = viewName;
        }
    }

    public class GWTransitionControl : TabControl
    {
    }
}
