/*
 * Builds and holds a tri-state checkbox tree from a DataTable. Each row's path column, split on
 * '%', names a chain of group nodes, and the row itself becomes a leaf under the last node, stored
 * in tag. Initialize then walks the finished tree to set the Parent links that SetIsChecked needs
 * to push a change upward. Setting IsChecked cascades the value down to the children and then
 * re-derives each ancestor from its children, raising PropertyChanged for IsChecked on each node
 * that changes. Name and IsExpanded notify as dependency properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace AlarmCenter.GWUserControlLibrary
{
    public class FooViewModel : DependencyObject, INotifyPropertyChanged
    {
        #region Data

        public static readonly DependencyProperty NameProperty =
           DependencyProperty.Register("Name", typeof(string), typeof(FooViewModel));

        public static readonly DependencyProperty IsExpandedProperty =
           DependencyProperty.Register("IsExpanded", typeof(bool), typeof(FooViewModel), new PropertyMetadata(true));

        private bool? _isChecked = false;
        private List<FooViewModel> _children;
        private FooViewModel _parent;
        public object tag = null;
        #endregion // Data

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        #region IsExpanded

        /// <summary>
        /// Gets/sets whether the TreeViewItem 
        /// associated with this object is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        #endregion // IsExpanded

        /// <summary>
        /// 根据指定的DataTable生成树型结构数据，该DataTable可以是经过数据中心GetDataTable方法得到的
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="nameColunm">FooViewModel.Name关联的数据列名称</param>
        /// <param name="pathColumn">编码树型结构的数据列名称</param>
        /// <returns></returns>
        public static List<FooViewModel> CreateTreeSourceFromDataTable(DataTable dt, string nameColunm, string pathColumn)
        {
            List<FooViewModel> root = new List<FooViewModel>();
            // A null or empty table, or a blank path column name, gives an empty list.
            if (dt == null || dt.Rows.Count == 0 || string.IsNullOrWhiteSpace(pathColumn))
                return root;
            string sPath;
            string sNodeName;
            foreach (DataRow row in dt.Rows)
            {
                sPath = row[pathColumn].ToString().Trim();
                sNodeName = row[nameColunm].ToString().Trim();
                if (string.IsNullOrWhiteSpace(sPath))
                {
                    continue;
                }
                else
                {
                    // Example: path "A%B" with name "X" reuses or creates root A and child B, then
                    // adds leaf X under B. A second row with the same path shares A and B but
                    // still adds a new leaf, even if its name is a duplicate.
                    FooViewModel node = GetNodeOfPath(root, sPath);
                    node.Children.Add(new FooViewModel(sNodeName) { tag = row });
                }
            }

            // Parent links are set only here, after all rows are added; IsChecked changes made
            // before this do not reach parents.
            foreach (FooViewModel node in root)
            {
                node.Initialize();
            }
            return root;
        }

        public static FooViewModel GetNodeOfPath(List<FooViewModel> roots, string pathConfig)
        {
            // Segments are trimmed and matched by exact name. An empty segment, as in "A%%B" or
            // after a trailing '%', becomes a node with an empty name. Split always yields at
            // least one segment, so the returned node is not null.
            string[] segments = pathConfig.Split('%');
            List<FooViewModel> currentLevel = roots;
            FooViewModel node = null;
            for (int i = 0; i < segments.Length; i++)
            {
                string sNode = segments[i].Trim();
                node = GetLevelNode(currentLevel, sNode);
                if (node == null)
                {
                    node = new FooViewModel(sNode);
                    currentLevel.Add(node);
                }
                currentLevel = node.Children;
            }
            return node;
        }

        /// <summary>
        /// Linear search that returns the first node whose Name equals nodeName (case-sensitive),
        /// or null if none does.
        /// </summary>
        private static FooViewModel GetLevelNode(List<FooViewModel> levelNodes, string nodeName)
        {
            foreach (var levelNode in levelNodes)
            {
                if (levelNode.Name == nodeName)
                {
                    return levelNode;
                }
            }
            return null;
        }

        #region Constructors

        public FooViewModel()
        {
            Children = new List<FooViewModel>();
        }

        public FooViewModel(string name)
        {
            Name = name;
            Children = new List<FooViewModel>();
        }

        public FooViewModel(string name, bool isExpaned)
        {
            Name = name;
            IsExpanded = isExpaned;
            Children = new List<FooViewModel>();
        }

        /// <summary>
        /// Recursive, depth first: sets each child's Parent and then initializes that child's own
        /// subtree.
        /// </summary>
        public void Initialize()
        {
            foreach (FooViewModel child in Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }

        #endregion // Constructor

        #region Properties

        public List<FooViewModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
            }
        }

        bool _isInitiallySelected;

        public bool IsInitiallySelected
        {
            get { return _isInitiallySelected; }
            set { _isInitiallySelected = value; }
        }

        public FooViewModel Parent
        {
            get { return _parent; }
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        #endregion // Properties

        #region Private Methods

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning early on an unchanged value is also what stops the upward and downward
            // recursion.
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (updateChildren)
            {
                // The downward pass turns null into false, so setting IsChecked to null through
                // the property ends as false for this node and all its children.
                _isChecked = (value.HasValue ? value : false);
                // Children get updateParent false so they do not each re-verify this node during
                // the cascade; this node informs its own parent once below.
                Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));
            }

            if (updateParent && _parent != null)
                _parent.VerifyCheckState();
            OnPropertyChanged("IsChecked");
        }

        void VerifyCheckState()
        {
            // Example: children true, true give true, while true, false give null at the first
            // mismatch. With no children the state stays null.
            bool? state = null;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }

            // updateChildren false keeps a mixed null state from being forced down onto the
            // children, and updateParent true carries the new state on up the tree.
            this.SetIsChecked(state, false, true);
        }

        #endregion

        #region INotifyPropertyChanged Members

        void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
