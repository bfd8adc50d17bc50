/*
 * A node in an equipment tree that holds its display values as dependency properties and rolls its
 * state and arming flag up from children to parents. Fill Children first, then call Initialize on
 * the root. It sets each child's _parent recursively, and each node computes its own summary from
 * its children. After that, a change to EquipItemState or EquipBuFang on any node makes the parent
 * recompute. If the parent's value then changes, its own callback reaches the grandparent, so
 * updates climb toward the root.
 */
using System.Collections.Generic;
using System.Windows;

using AlarmCenter.Core;

namespace AlarmCenter.GWUserControlLibrary
{
    public class GWEquipTreeItemViewModel : DependencyObject
    {
        public static readonly DependencyProperty NameProperty
            = DependencyProperty.Register("Name", typeof(string), typeof(GWEquipTreeItemViewModel),
            new PropertyMetadata(string.Empty));
        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("节点设备名称")]
        public string Name
        {
            get { return (string)this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GWEquipTreeItemViewModel),
            new PropertyMetadata(false));
        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("节点是否展开")]
        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }
        public static readonly DependencyProperty EquipImageProperty =
            DependencyProperty.Register("EquipImage", typeof(string), typeof(GWEquipTreeItemViewModel),
            new PropertyMetadata(string.Empty));
        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("设备图片文件名称")]
        public string EquipImage
        {
            get { return (string)this.GetValue(EquipImageProperty); }
            set { this.SetValue(EquipImageProperty, value); }
        }
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(GWEquipTreeItemViewModel),
            new PropertyMetadata(false));
        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("节点是否可用")]
        public bool IsEnabled
        {
            get { return (bool)this.GetValue(IsEnabledProperty); }
            set { this.SetValue(IsEnabledProperty, value); }
        }
        /// <summary>
        /// Defaults to OK. The change callback pushes a recomputation up to the parent.
        /// </summary>
        public static readonly DependencyProperty EquipItemStateProperty =
            DependencyProperty.Register("EquipItemState", typeof(EquipState), typeof(GWEquipTreeItemViewModel),
            new PropertyMetadata(EquipState.OK,
            new PropertyChangedCallback(EquipItemStatePropertyChangedCallback)));
        /// <summary>
        /// Nodes with no parent trigger nothing, and that includes every node before Initialize has
        /// linked it.
        /// </summary>
        private static void EquipItemStatePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWEquipTreeItemViewModel item = sender as GWEquipTreeItemViewModel;
            if (item != null && item._parent != null)
            {
                item._parent.VerifyEquipItemState();
            }
        }
        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("节点设备状态")]
        public EquipState EquipItemState
        {
            get { return (EquipState)this.GetValue(EquipItemStateProperty); }
            set { this.SetValue(EquipItemStateProperty, value); }
        }
        /// <summary>
        /// Declared as bool? with a default of true. Null stands for a parent whose children are
        /// mixed.
        /// </summary>
        public static readonly DependencyProperty EquipBuFangProperty =
            DependencyProperty.Register("EquipBuFang", typeof(bool?), typeof(GWEquipTreeItemViewModel),
            new PropertyMetadata(true,
            new PropertyChangedCallback(EquipBuFangPropertyChangedCallback)));
        private static void EquipBuFangPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWEquipTreeItemViewModel item = sender as GWEquipTreeItemViewModel;
            if (item != null && item._parent != null)
            {
                item._parent.VerifyEquipBuFang();
            }
        }
        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("节点布防状态")]
        public bool? EquipBuFang
        {
            get { return (bool?)this.GetValue(EquipBuFangProperty); }
            set { this.SetValue(EquipBuFangProperty, value); }
        }

        public System.Xml.XmlAttributeCollection tag = null;
        public bool IsNameAutoBind = false;

        public GWEquipTreeItemViewModel()
        {
            this.Children = new List<GWEquipTreeItemViewModel>();
        }
        /// <summary>
        /// Both constructors leave an empty Children list, so Initialize can walk any node.
        /// </summary>
        public GWEquipTreeItemViewModel(string name, string imagefilename, bool isExpanded)
        {
            this.Name = name;
            this.EquipImage = imagefilename;
            this.IsExpanded = isExpanded;
            this.Children = new List<GWEquipTreeItemViewModel>();
        }

        private List<GWEquipTreeItemViewModel> _children;
        /// <summary>
        /// Only Initialize sets _parent, so children added or replaced later have no parent link
        /// until Initialize runs again.
        /// </summary>
        public List<GWEquipTreeItemViewModel> Children
        {
            get { return _children; }
            set { _children = value; }
        }

        private GWEquipTreeItemViewModel _parent;

        public void Initialize()
        {
            // The parent link is set before the child initializes. The child's own recomputation
            // can therefore already call this node's Verify methods, and the calls after the loop
            // give the final result.
            foreach (GWEquipTreeItemViewModel childItem in this.Children)
            {
                childItem._parent = this;
                childItem.Initialize();
            }
            VerifyEquipItemState();
            VerifyEquipBuFang();
        }

        /// <summary>
        /// Nodes with no children keep their own state. For example, children OK, Notice and
        /// Offline give errCount 1, so Alarm. Children OK and Offline give okCount 1 of 2, so
        /// Offline. All OK gives OK.
        /// </summary>
        private void VerifyEquipItemState()
        {
            //遍历子项，如果有子项ItemState为Alarm或Notice，则设置为Alarm
            //如果子项的ItemState全都为OK，则为OK
            //否则，设置为Offline
            if (this.Children.Count > 0)
            {
                EquipState es;
                int errCount = 0;
                int okCount = 0;
                for (int i = 0; i < this.Children.Count; i++)
                {
                    if (this.Children[i].EquipItemState == EquipState.Alarm || this.Children[i].EquipItemState == EquipState.Notice)
                    {
                        errCount++;
                    }
                    if (this.Children[i].EquipItemState == EquipState.OK)
                    {
                        okCount++;
                    }
                }
                if (errCount > 0)
                {
                    es = EquipState.Alarm;
                }
                else if (okCount == this.Children.Count)
                {
                    es = EquipState.OK;
                }
                else
                {
                    es = EquipState.Offline;
                }
                this.EquipItemState = es;
            }
        }
        /// <summary>
        /// Nodes with no children keep their own value. For example, children true, true and null
        /// give buFangCount 2 of 3 and cheFangCount 0, so the parent becomes null.
        /// </summary>
        private void VerifyEquipBuFang()
        {
            //遍历子项，如果子项的EquipBuFang全都为True，则为True
            //如果子项的EquipBuFang全都为False，则为False
            //否则为Null
            if (this.Children.Count > 0)
            {
                bool? eb;
                int buFangCount = 0;
                int cheFangCount = 0;
                for (int i = 0; i < this.Children.Count; i++)
                {
                    // A null child value counts toward neither total, so any null child makes the
                    // parent null.
                    if (this.Children[i].EquipBuFang.GetValueOrDefault() && this.Children[i].EquipBuFang.HasValue)
                    {
                        buFangCount++;
                    }
                    if (!this.Children[i].EquipBuFang.GetValueOrDefault() && this.Children[i].EquipBuFang.HasValue)
                    {
                        cheFangCount++;
                    }
                }
                if (buFangCount == this.Children.Count)
                    eb = true;
                else if (cheFangCount == this.Children.Count)
                    eb = false;
                else
                    eb = null;
                this.EquipBuFang = eb;
            }
        }

    }
}
