/*
 * Builds a navigable tree from an XML file under the application root, keeps only the nodes the
 * logged-in user may browse, and binds each node's state, alarm-set flag and name to live
 * equipment data. Clicking a node either opens a view through the data center or, in page-tree
 * mode, builds a page and shows it in the right-hand grid, replacing and disposing the previous
 * page. DoAttach follows the same path from outside. Each node keeps a reference to its element's
 * attributes, so expanded states can be written back into the loaded XmlDocument and saved to the
 * same file. Value converters at the end turn equipment state into a brush or text, a telemetry
 * value into a state, and an int count into a font weight.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AlarmCenter.DataCenter;
using AlarmCenter.GWWpfCustomControlLibrary;
using System.Xml;
using System.ComponentModel;
using System.Windows.Markup;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// GWPageTree.xaml 的交互逻辑
    /// </summary>
    public partial class GWPageTree : GWUserContentControl,IGWPageContent
    {
        /// <summary>
        /// 视图是否已经被显示过
        /// </summary>
        public bool HasBeenLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// 是否显示[导航面板]
        /// </summary>
        [Description("是否显示[导航面板]")]
        [Category("AlarmCenter Properties")]
        public bool? ShowNavigationPad
        {
            get;
            set;
        }
        /// <summary>
        /// 是否显示[设备列表]
        /// </summary>
        [Description("是否显示[设备列表]")]
        [Category("AlarmCenter Properties")]
        public bool? ShowEquipListPad
        {
            get;
            set;
        }
        /// <summary>
        /// 是否显示[系统快照]
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("是否显示[系统快照]")]
        public bool? ShowRealtimeEventPad
        {
            get;
            set;
        }
        /// <summary>
        /// 是否显示[信息面板]
        /// </summary>
        [Description("是否显示[信息面板]")]
        [Category("AlarmCenter Properties")]
        public bool? ShowInfoPad
        {
            get;
            set;
        }

        #region IGWContentPage 成员

        public string EPID_AMID
        {
            get;
            set;
        }

        /// <summary>
        /// 处理外界对IGWPageContent指定的请求
        /// </summary>
        public virtual void DoAttach(string plStr)
        {
            // Example: "X12_34" loses its first character and becomes "12_34", which splits into
            // ["12","34"]. If the current page is not "12", that page is built, and then "D34" is
            // passed to it. With no underscore, only the page switch happens.
            if (string.IsNullOrWhiteSpace(plStr))
                return;

            string[] parts = plStr.Substring(1).Split("_".ToCharArray());
            string targetEpidAmid = parts[0];
            if (currentIPage == null || currentIPage.EPID_AMID != targetEpidAmid)
            {
                //重新创建当前显示的page
                ClickShowPageTree(targetEpidAmid);
            }

            if (currentIPage != null && parts.Length > 1)
            {
                // Only the second part is forwarded, prefixed with "D". Any parts after it are
                // ignored.
                currentIPage.DoAttach(string.Format("D{0}", parts[1]));
            }
        }

        public virtual void Dispose()
        {
            // The control owns only the page it is currently showing. Pages that were replaced
            // earlier were disposed then.
            if (currentIPage != null)
                currentIPage.Dispose();
        }

        #endregion

        /// <summary>
        /// Reloading reuses this document. Node models point into its elements' attribute
        /// collections, so models and document must come from the same load for the save pairing to
        /// match.
        /// </summary>
        XmlDocument xd = new XmlDocument();
        string appRootPath = Core.General.GetApplicationRootPath();//应用程序根路径
        string treeFilePath;
        /// <summary>
        /// Set once in the constructor from whether a page XML name was given. It decides whether a
        /// node's ClickShowPage is shown in place or opened as a separate view.
        /// </summary>
        bool isPageTree;
        GWWpfCustomControlLibrary.IGWPageContent currentIPage;
        string xmlServerPath;//xml配置文件的原始地址
        string xmlAbsPath;//xml配置文件的绝对地址
        /// <summary>
        /// Starts false and is not changed in this class, so permission filtering and pruning of
        /// empty nodes are applied.
        /// </summary>
        private bool IsShowAllNodes = false;
        public string HelpPath
        {
            get;
            set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pageXmlName">指定pageTree（导航页面）的xml名，显示或不显示导航栏</param>
        public GWPageTree(string pageXmlName)
        {
            InitializeComponent();

            GWResourcesLocalization();

            // Example: "Main" loads \data\AlarmCenter\GWPageTree\Main.xml under the root. A null
            // or blank name loads GWEquipTree.xml and hides the splitter and page grid, and the
            // Auto width lets the tree column shrink to fit.
            isPageTree = !string.IsNullOrWhiteSpace(pageXmlName);
            treeFilePath = isPageTree ? string.Format(@"\data\AlarmCenter\GWPageTree\{0}.xml", pageXmlName) :
                                        @"\data\AlarmCenter\GWEquipTree.xml";
            if (!isPageTree)
            {
                gridSplitter.Visibility = System.Windows.Visibility.Collapsed;
                gridPage.Visibility = System.Windows.Visibility.Collapsed;
                colPage.Width = GridLength.Auto;
            }

            #region 创建页面树xml，获取对应树的所有节点
            // When the proxy reports no SupportDDCK support, touch manipulation and panning are
            // turned off on the tree.
            if (!DataCenter.DataCenter.proxy.SupportDDCK())
            {
                treeEquip.IsManipulationEnabled = false;
                ScrollViewer.SetPanningMode(treeEquip, System.Windows.Controls.PanningMode.None);
            }
            try
            {
                // The path is stored before loading so that RefreshTree and
                // SaveTreeNodesIsExpandedStates use the same file even if this first load fails.
                xmlAbsPath = appRootPath + treeFilePath;
                xd.Load(xmlAbsPath);
                treeEquip.ItemsSource = CreateRoots();
                
                #endregion
            }
            catch (SystemException se)
            {
                // A missing or malformed file raises a SystemException subtype. It is logged,
                // ItemsSource stays unset and the control is still created.
                DataCenter.DataCenter.WriteLogFile(se.Message);
            }
        }

        public void RefreshTree()
        {
            try
            {
                // The file is read again, so expansions not yet saved with
                // SaveTreeNodesIsExpandedStates are lost, and every binding is rebuilt on new
                // models.
                xd.Load(xmlAbsPath);
                treeEquip.ItemsSource = CreateRoots();
            }
            catch (SystemException se)
            {
                DataCenter.DataCenter.WriteLogFile(se.Message);
            }
        }
        private void GWResourcesLocalization()
        {
           
        }
        
        #region 创建节点

        private List<GWEquipTreeItemViewModel> CreateRoots()
        {
            List<GWEquipTreeItemViewModel> roots = new List<GWEquipTreeItemViewModel>();
            // Only direct children of the root named GWEquipTreeItem become roots. Comments and
            // other tags are skipped, and Initialize is called on each kept root only.
            var nodes = xd.DocumentElement.ChildNodes;
            foreach (var node in nodes)
            {
                XmlElement xe = node as XmlElement;

                if (xe != null
                    && xe.Name == "GWEquipTreeItem")
                {
                    GWEquipTreeItemViewModel rootModel = CreateEquipTreeViewModel(xe);
                    if (IsShowAllNodes || rootModel != null)
                    {
                        rootModel.Initialize();
                        roots.Add(rootModel);
                    }
                }
            }
            return roots;
        }

        
        /// <summary>
        /// 递归创建设备树节点
        /// </summary>
        /// <param name="xe">XmlElement</param>
        /// <returns></returns>
        private GWEquipTreeItemViewModel CreateEquipTreeViewModel(XmlElement xe)
        {
            string eqpNo = xe.GetAttribute("EquipNo");
            int eqpNoInt ;
            // A node is kept when it has no EquipNo (a grouping node) or when its EquipNo parses
            // and the user may browse that equipment. Example: EquipNo="abc" fails TryParse, so
            // the node and its whole subtree are dropped.
            if (IsShowAllNodes || string.IsNullOrWhiteSpace(eqpNo) || (int.TryParse(eqpNo,out eqpNoInt) && DataCenter.DataCenter.LoginUser.CanBrowse2Equip(eqpNoInt)))
            {
                string name = xe.GetAttribute("Name");
                string imagePath = xe.GetAttribute("Image");
                string tabItemImageAbsPath = appRootPath + string.Format(@"\data\AlarmCenter\GWEquipTreeImages\{0}", imagePath);
                string isExpanded = xe.GetAttribute("IsExpanded");
                // Any casing of "true" expands the node, and anything else, including a missing
                // attribute, leaves it collapsed. This also reads back the "True"/"False" that the
                // save writes.
                bool isExpandedB = (isExpanded.ToUpper() == "TRUE");
                string ycRecNo = xe.GetAttribute("EquipStateYcNo");
                //创建 某个设备节点
                GWEquipTreeItemViewModel gwETIViewModel = new GWEquipTreeItemViewModel(name, tabItemImageAbsPath, isExpandedB);

                BindingEquipItemStateAndName(gwETIViewModel, name, eqpNo, ycRecNo);

                // The click handler reads ClickShowPage, EquipNo and CeDianConfig from this
                // reference, and the save matches models to elements by it.
                gwETIViewModel.tag = xe.Attributes;
                // Returning here skips the pruning below, so an element with no child nodes and no
                // EquipNo is still shown. Only a grouping node whose children were all filtered
                // out is dropped.
                if (xe.ChildNodes.Count == 0)
                {
                    return gwETIViewModel;
                }
                foreach (var node in xe.ChildNodes)
                {
                    XmlElement xeNew = node as XmlElement;

                    if (xeNew != null
                        && xeNew.Name == "GWEquipTreeItem")
                    {
                        //创建某个设备下级子设备
                        GWEquipTreeItemViewModel childGWETIViewModel = CreateEquipTreeViewModel(xeNew);
                        if (IsShowAllNodes || childGWETIViewModel!=null)
                            gwETIViewModel.Children.Add(childGWETIViewModel);
                    }
                }
                // Example: a group with two children whose equipment the user cannot browse ends
                // with zero children and returns null. Its parent then drops it too.
                if (string.IsNullOrWhiteSpace(eqpNo) && gwETIViewModel.Children.Count == 0)//如果配置的读配置的页面节点，而且没有子节点，则不显示
                    return null;

                return gwETIViewModel;
            }
            else
            {
                return null;
            }
        }

        private void BindingEquipItemStateAndName(GWEquipTreeItemViewModel model, string name, string eqpNo, string ycNo)
        {
            myEquipItem eqpItem;
            int equipNo;
            // No binding is made unless EquipNo parses and names an entry in EqpItemDict, and the
            // model then keeps the name given to its constructor.
            if (int.TryParse(eqpNo, out equipNo) && Proxy_DataCenter.EqpItemDict.TryGetValue(equipNo, out eqpItem))
            {
                Binding bng;

                #region 取设备状态
                int ycRecNo;
                myProxy_YCItem ycItem;
                // When EquipStateYcNo names a telemetry item of this equipment, the state comes
                // from that item's value through YcValueToEquipStateConverter and EquipBuFang is
                // cleared. In that case the name is never auto-bound, even if the Name attribute
                // is blank.
                if (int.TryParse(ycNo, out ycRecNo) && eqpItem.YCItemDict.TryGetValue(ycRecNo, out ycItem))//如果配置了取状态的遥测，则绑定该遥测
                {
                    bng = new Binding("m_YCValue");
                    bng.Source = ycItem;
                    bng.Converter = new YcValueToEquipStateConverter();
                    BindingOperations.SetBinding(model, GWEquipTreeItemViewModel.EquipItemStateProperty, bng);
                    model.EquipBuFang = null;
                }
                else//如果没有有配置取设备状态的遥测
                {
                    // Without that telemetry item, the state and m_Bufang come from the equipment
                    // record itself.
                    bng = new Binding("m_State");
                    bng.Source = eqpItem.EquipItem;
                    BindingOperations.SetBinding(model, GWEquipTreeItemViewModel.EquipItemStateProperty, bng);

                    Binding bngBuFang = new Binding("m_Bufang");
                    bngBuFang.Source = eqpItem.EquipItem;
                    BindingOperations.SetBinding(model, GWEquipTreeItemViewModel.EquipBuFangProperty, bngBuFang);

                    #region 绑定设备名称
                    // A blank Name attribute makes the node show the equipment's live name, and
                    // IsNameAutoBind records that the name is bound and not configured.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        Binding bngName = new Binding("m_EquipNm");
                        bngName.Source = eqpItem.EquipItem;
                        BindingOperations.SetBinding(model, GWEquipTreeItemViewModel.NameProperty, bngName);
                        model.IsNameAutoBind = true;
                    }
                    #endregion
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns the configured name when it is non-blank, otherwise the equipment's current
        /// name, otherwise an empty string when the number does not parse or is unknown.
        /// </summary>
        private string GetEquipName(string name, string eqpNo)
        {
            if (!string.IsNullOrWhiteSpace(name))
                return name;

            int eqpNoInt;
            myEquipItem eqpItem;
            if (int.TryParse(eqpNo, out eqpNoInt) && Proxy_DataCenter.EqpItemDict.TryGetValue(eqpNoInt, out eqpItem))
            {
                return eqpItem.EquipItem.m_EquipNm;
            }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// 树节点的鼠标左键响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlockName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender must be the node template's StackPanel whose DataContext is the node
            // model. When ClickShowPage is present it takes priority over EquipNo.
            GWEquipTreeItemViewModel model = (sender as StackPanel).DataContext as GWEquipTreeItemViewModel;
            XmlAttributeCollection attributes = model.tag;
            string dataRef = attributes["ClickShowPage"]?.Value;
            if (string.IsNullOrWhiteSpace(dataRef))
            {
                string eqpNo = attributes["EquipNo"]?.Value;
                if (!string.IsNullOrWhiteSpace(eqpNo))//判断是否配置了关联的设备
                {
                    #region 提取点击的设备的信息
                    int equipNo;
                    myEquipItem eqpItem;
                    // Rights are checked again at click time, and an unknown equipment number
                    // produces the same no-rights dialog.
                    if (!int.TryParse(eqpNo, out equipNo)
                        || !Proxy_DataCenter.EqpItemDict.TryGetValue(equipNo, out eqpItem)
                        || !DataCenter.DataCenter.LoginUser.CanBrowse2Equip(equipNo))
                    {
                        DataCenter.DataCenter.ShowInfoDialog(ICSharpCode.Core.ResourceService.GetString("AlarmCenter.UI.Button.OK"),
                            ICSharpCode.Core.ResourceService.GetString("AlarmCenter.addin.EquipListPad.NoRight"),
                            ICSharpCode.Core.ResourceService.GetString("AlarmCenter.UI.Remind"));
                    }
                    else
                    {
                        // model.Name may be the live bound name. Example: CeDianConfig="Pump" and
                        // name "P1" load "E:Pump/P1". Without CeDianConfig the click does nothing.
                        string equipNm = model.Name;
                        string cedianConfig = attributes["CeDianConfig"]?.Value;
                        if (!string.IsNullOrWhiteSpace(cedianConfig))//判断是否配置了点击后要显示的页面
                            //点击后，打开绑定的页面
                            DataCenter.DataCenter.LoadView(string.Format("E:{0}/{1}", cedianConfig, equipNm));
                    }
                    #endregion
                }
            }
            else
            {
                // In equipment-tree mode the page grid is hidden, so the reference is opened as a
                // separate view.
                if(!isPageTree)
                    DataCenter.DataCenter.LoadView(dataRef);
                else
                    ClickShowPageTree(dataRef);
            }

        }
        /// <summary>
        /// 在页面的rightpage上显示点击的树节点的目标页面
        /// </summary>
        /// <param name="clickShowPage">页面对应的id</param>
        private void ClickShowPageTree(string clickShowPage)
        {
            // The new page replaces the old one in gridPage and becomes currentIPage, which
            // DoAttach and Dispose then use. The old page is disposed.
            if (currentIPage != null)
                currentIPage.Dispose();
            currentIPage = GWPageViewContent.ConstructGWPageContent(clickShowPage);
            gridPage.Children.Clear();
            gridPage.Children.Add(currentIPage as UIElement);
        }

        /// <summary>
        /// 保存树节点的展开状态
        /// </summary>
        public void SaveTreeNodesIsExpandedStates()
        {
            // If loading failed, roots is null and the recursion returns at once, but the document
            // is still written back to the same file.
            List<GWEquipTreeItemViewModel> roots = treeEquip.ItemsSource as List<GWEquipTreeItemViewModel>;
            SetIsExpandedOfXmlElement(xd.DocumentElement.ChildNodes, roots);
            xd.Save(xmlAbsPath);
        }

        private void SetIsExpandedOfXmlElement(XmlNodeList xnl, List<GWEquipTreeItemViewModel> roots)
        {
            if (xnl == null || roots == null)
                return;
            // Each model is paired with the element whose attributes it holds. Both run in document
            // order, so comments and elements that made no model are passed over. A rename in
            // SetWindow has already written the Name into those attributes.
            for (int i = 0, j = xnl.Count, k = 0; i < j && k < roots.Count; i++)
            {
                XmlElement xe = xnl[i] as XmlElement;
                if (xe == null || roots[k].tag != xe.Attributes)
                    continue;
                GWEquipTreeItemViewModel model = roots[k++];
                // bool.ToString writes "True" or "False", which CreateEquipTreeViewModel reads
                // back case-insensitively.
                xe.SetAttribute("IsExpanded", model.IsExpanded.ToString());

                if (xe.ChildNodes != null && xe.ChildNodes.Count > 0
                          && model.Children != null && model.Children.Count > 0)
                {
                    // Recursion happens only when both sides have children, and the same reference
                    // matching skips child elements that produced no model.
                    SetIsExpandedOfXmlElement(xe.ChildNodes, model.Children);
                }
            }
        }

        //右键单击遥测出设置菜单
        private void TextBlockName_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UserItem currentUser = DataCenter.DataCenter.LoginUser;
            // Administrators and users allowed to open the WPF configuration add-in get a modal
            // SetWindow for the node. Other users get no response.
            if (currentUser.IsAdministrator ||
                currentUser.CanOpen2Addin("AlarmCenter.WPFConfig.WPFConfigViewContent"))
            {
                StackPanel panel = sender as StackPanel;
                GWEquipTreeItemViewModel model = panel.DataContext as GWEquipTreeItemViewModel;
                SetWindow win = new SetWindow(model);
                win.ShowDialog();
            }
        }
    }

    #region 转换器
    public class EquipStateToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The bound value must be a boxed EquipState, or the cast throws.
            Core.EquipState mEquipState = (Core.EquipState)value;
            SolidColorBrush mSolid = new SolidColorBrush();
            // States that match no case below keep this default colour.
            mSolid.Color =Colors.DeepSkyBlue;
            switch (mEquipState)
            {
                case Core.EquipState.Initial:
                    mSolid.Color = Colors.DeepSkyBlue;
                    break;
                case Core.EquipState.CommunicaitonOK:
                    mSolid.Color = Colors.LimeGreen;
                    break;
                case Core.EquipState.HaveAlarm:
                    mSolid.Color = Colors.Red;
                    break;
                case Core.EquipState.HaveSetParm:
                    mSolid.Color = Colors.Yellow;
                    break;
                case Core.EquipState.NoCommunication:
                    mSolid.Color = Colors.Gray;
                    break;
                case Core.EquipState.CheFang:
                    mSolid.Color = Colors.RoyalBlue;
                    break;
            }
            return mSolid;
        }
        /// <summary>
        /// These converters support only one-way bindings, because writing a value back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class EquipStateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed EquipState. States without a case return an empty
            // string.
            Core.EquipState mEquipState = (Core.EquipState)value;
            switch (mEquipState)
            {
                case Core.EquipState.Initial:
                    return ICSharpCode.Core.ResourceService.GetString("AlarmCenter.EquipState.Initial");
                case Core.EquipState.CommunicaitonOK:
                    return ICSharpCode.Core.ResourceService.GetString("AlarmCenter.EquipState.CommunicaitonOK");
                case Core.EquipState.HaveAlarm:
                    return ICSharpCode.Core.ResourceService.GetString("AlarmCenter.EquipState.HaveAlarm");
                case Core.EquipState.HaveSetParm:
                    return ICSharpCode.Core.ResourceService.GetString("AlarmCenter.EquipState.HaveSetParm");
                case Core.EquipState.NoCommunication:
                    return ICSharpCode.Core.ResourceService.GetString("AlarmCenter.EquipState.NOCommunication");
                case Core.EquipState.CheFang:
                    return ICSharpCode.Core.ResourceService.GetString("AlarmCenter.EquipState.CheFang");
                default:
                    return string.Empty;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class YcValueToEquipStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Core.EquipState mEquipState = Core.EquipState.Initial;
            try
            {
                // Convert.ToInt32 rounds a fractional value to the nearest integer, so 2.6 becomes
                // 3 and maps to HaveSetParm, and a null value becomes 0 and maps to
                // NoCommunication. Integers outside 0 to 5 keep Initial.
                switch (System.Convert.ToInt32(value))
                {
                    case 0:
                        mEquipState = Core.EquipState.NoCommunication;
                        break;
                    case 1:
                        mEquipState = Core.EquipState.CommunicaitonOK;
                        break;
                    case 2:
                        mEquipState = Core.EquipState.HaveAlarm;
                        break;
                    case 3:
                        mEquipState = Core.EquipState.HaveSetParm;
                        break;
                    case 4:
                        mEquipState = Core.EquipState.Initial;
                        break;
                    case 5:
                        mEquipState = Core.EquipState.CheFang;
                        break;
                }
            }catch(SystemException){
                // Values that cannot be converted (format, cast or overflow errors) fall back to
                // Initial.
                mEquipState = Core.EquipState.Initial;
            }
            return mEquipState;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// XmlElement是否被选择上设置字体加粗的布尔值转换成FontWeights枚举变量的转换器
    /// </summary>
    public class FontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int, or the cast throws. Any positive count gives
            // Black, while zero or a negative count gives Normal.
            int c = (int)value;
            if (c > 0)
            {
                return FontWeights.Black;
            }
            return FontWeights.Normal;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion
}
