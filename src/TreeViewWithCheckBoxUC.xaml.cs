/*
 * A user control wrapping a TreeView named tree. The list constructor sets the FooViewModel roots
 * as DataContext, and a value converter turns an int into a bool.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using AlarmCenter.GWWpfCustomControlLibrary;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// 绑定到这个usercontrol的数据，一定要继承自FooViewModel
    /// </summary>
    public partial class TreeViewWithCheckBoxUC : GWUserContentControl
    {
        public TreeViewWithCheckBoxUC()
        {
            InitializeComponent();
            tree.Focus();
        }

        public TreeViewWithCheckBoxUC(List<FooViewModel> o)
        {
            InitializeComponent();
            DataContext = o;
            tree.Focus();
        }

        /// <summary>
        /// Exposes the inner TreeView so callers can reach its items and selection directly.
        /// </summary>
        public System.Windows.Controls.TreeView Tree
        {
            get { return this.tree; }
        }
    }

    /// <summary>
    /// 用于TreeViewWithCheckBoxUC 里面三态checkbox的value转换类
    /// </summary>
    public class CheckBox3StateConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            bool b;
            // The value must be a boxed int: a positive value gives true, and zero or a negative
            // value gives false. ConvertBack throws, so only one-way bindings can use this
            // converter.
            int i = (int)value;
            b = i > 0;
            return b;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
