/*
 * Shows the real-time events that match a configured equipment and point filter, together with an
 * optional plan document, and lets the user confirm an event. Setting EventsPlanConfig or
 * EventLevel runs ResetEvents. It splits the config into a filter part and a plan number, loads
 * the plan's FlowDocument, has GWUserLibCommon fill the two lookup dictionaries and rebuilds the
 * list. After that, each change to Proxy_DataCenter.RealTimeEventList reaches ReceiveWeakEvent
 * through WeekEventsListManager and rebuilds the list from GetFilteredEvents. DettachFlowDocument
 * has to be called when the control is finished with, so that this subscription is removed.
 */
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using AlarmCenter.GWWPFControls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using ICSharpCode.Core;
using System.Linq;
using AlarmCenter.GWWpfCustomControlLibrary;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// EventsPlanUC.xaml 的交互逻辑
    /// </summary>
    public partial class EventsPlanUC : GWUserContentControl, IWeakEventListener
    {
        /// <summary>
        /// These strings are resolved once from ResourceService when the type is first used, and
        /// are not read again afterwards.
        /// </summary>
        public static string s1 = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.PleaseConfirm");
        public static string sConfirmName = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ConfirmPeople");
        public static string sConfirmTime = ResourceService.GetString("AlarmCenter.AddIn.RealTimeEventPad.ConfirmTime");

        #region 依赖属性 HeaderText
        /// <summary>
        /// The default value "HeaderText" is never copied to txHeader, because the callback fires
        /// only on a change. Until a value is set, the header keeps the resource text assigned in
        /// the constructor.
        /// </summary>
        private static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register("HeaderText", typeof(string), typeof(EventsPlanUC),
                                        new PropertyMetadata("HeaderText", new PropertyChangedCallback(OnHeaderTextPropertyChangedCallback)));
        private static void OnHeaderTextPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            var v = sender as EventsPlanUC;
            if (v != null)
            {
                v.txHeader.Text = v.HeaderText;
            }
        }
        /// <summary>
        /// 标题文本的设置值
        /// </summary>
        [System.ComponentModel.Category("AlarmCenter Properties"), System.ComponentModel.Description("标题文字")]
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }
        #endregion

        #region EventsPlanConfig 依赖属性

        /// <summary>
        /// Holds text of the form filter/planNo. The part before '/' drives the event filter, and
        /// the part after it names the plan whose document is shown. Any change rebuilds both
        /// through ResetEvents.
        /// </summary>
        private static readonly DependencyProperty EventsPlanConfigProperty =
            DependencyProperty.Register("EventsPlanConfig", typeof(string), typeof(EventsPlanUC),
                                        new PropertyMetadata(string.Empty, OnResetEvents));

        /// <summary>
        /// 配置事件的设备测点及预案
        /// </summary>
        [Description("配置事件的设备测点及预案，例如51(C1_3,X1)+51(E,X3)+52(C1,X1)+7/PlanNo。")]
        [Category("AlarmCenter Properties")]
        public string EventsPlanConfig
        {
            get { return (string)GetValue(EventsPlanConfigProperty); }
            set { SetValue(EventsPlanConfigProperty, value); }
        }

        #endregion

        #region EventLevel 依赖属性

        /// <summary>
        /// Levels are compared as exact text after splitting on commas, so a level matches only if
        /// its ToString() form sits between commas with no extra spaces. For example, "3, 4" yields
        /// " 4", which is not "4". A change rebuilds the list through ResetEvents.
        /// </summary>
        private static readonly DependencyProperty EventLevelProperty =
            DependencyProperty.Register("EventLevel", typeof(string), typeof(EventsPlanUC),
                                        new PropertyMetadata("3,4,5,6,7,8", OnResetEvents));

        /// <summary>
        /// 事件级别的集合字符串，例如：3,4,5,6,7,8
        /// </summary>
        [Category("AlarmCenter Properties"), Description("事件级别的集合字符串，例如：3,4,5,6,7,8")]
        public string EventLevel
        {
            get { return (string)GetValue(EventLevelProperty); }
            set { SetValue(EventLevelProperty, value); }
        }

        #endregion

        /// <summary>
        /// This is the shared change callback for EventsPlanConfig and EventLevel, so changing
        /// either one re-parses the config and rebuilds the list.
        /// </summary>
        private static void OnResetEvents(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            var v = sender as EventsPlanUC;
            if (v != null)
                v.ResetEvents();
        }

        /// <summary>
        /// 不为0时要求设备号一致
        /// </summary>
        private Dictionary<int, List<string>> dicEqpNo_CeDianTypes = new Dictionary<int, List<string>>();

        /// <summary>
        /// 仅不含0测点的情况下匹配的dictionary，和上面的变量共同组成过滤条件
        /// </summary>
        private Dictionary<string, List<int>> dicEqpNoCeDianType_CeDianNos = new Dictionary<string, List<int>>();

        /// <summary>
        /// Registers with the weak event manager for the shared real-time list. The manager holds
        /// the listener weakly, so the list does not keep the control alive, but the control keeps
        /// receiving changes until DettachFlowDocument removes it.
        /// </summary>
        public EventsPlanUC()
        {
            InitializeComponent();
            txHeader.Text = ResourceService.GetString("AlarmCenter.bin.GWUserControlLibrary.EventPlanHeaer");
            WeekEventsListManager.AddListener(Proxy_DataCenter.RealTimeEventList, this);
        }

        /// <summary>
        /// listview item的过滤规则，但是当数据量很大时界面的刷新会很慢
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowFilter(object sender, FilterEventArgs e)
        {
            var item = e.Item as myRealTimeEventItem;
            if (item != null)
            {
                bool bBeAccepted = false;
                // The equipment number must be a key of dicEqpNo_CeDianTypes. In this method an
                // empty type list accepts every event of that equipment without checking level,
                // type or point number.
                if (dicEqpNo_CeDianTypes.Keys.Contains(item.Equipno))
                {
                    if (dicEqpNo_CeDianTypes[item.Equipno].Count == 0)
                    {
                        bBeAccepted = true;
                    }
                    else
                    {
                        // Example: Equipno 51, Type "c1", Level 3 and Ycyxno 3 give sType "C1" and
                        // key "51C1". The item passes if "3" is among the EventLevel parts, "C1"
                        // is in the type list for 51, and the point list under "51C1" is empty or
                        // holds 3.
                        string sType = string.IsNullOrEmpty(item.Type) ? string.Empty : item.Type.ToUpper();
                        string eqpNoType = item.Equipno.ToString() + sType;
                        string[] levels = EventLevel.Split(',');
                        if (levels.Contains(item.Level.ToString()) && dicEqpNo_CeDianTypes[item.Equipno].Contains(sType))
                        {
                            // The second dictionary is indexed directly, so each type listed for
                            // an equipment needs an entry keyed by equipment number plus
                            // upper-case type.
                            if (dicEqpNoCeDianType_CeDianNos[eqpNoType].Count == 0 || dicEqpNoCeDianType_CeDianNos[eqpNoType].Contains(item.Ycyxno))
                            {
                                bBeAccepted = true;
                            }
                        }
                    }
                }
                // Only myRealTimeEventItem items get a decision here; any other item keeps the
                // Accepted value already in the event args.
                e.Accepted = bBeAccepted;
            }
            return;
        }

        /// <summary>
        /// Applies the same test as ShowFilter but returns it as a bool; a null item gives false.
        /// </summary>
        private bool IsEventItemBeAccepted(myRealTimeEventItem item)
        {
            bool bBeAccepted = false;
            if (item != null)
            {
                if (dicEqpNo_CeDianTypes.Keys.Contains(item.Equipno))
                {
                    if (dicEqpNo_CeDianTypes[item.Equipno].Count == 0)
                    {
                        bBeAccepted = true;
                    }
                    else
                    {
                        string sType = string.IsNullOrEmpty(item.Type) ? string.Empty : item.Type.ToUpper();
                        string eqpNoType = item.Equipno.ToString() + sType;
                        string[] levels = EventLevel.Split(',');
                        if (levels.Contains(item.Level.ToString()) && dicEqpNo_CeDianTypes[item.Equipno].Contains(sType))
                        {
                            if (dicEqpNoCeDianType_CeDianNos[eqpNoType].Count == 0 || dicEqpNoCeDianType_CeDianNos[eqpNoType].Contains(item.Ycyxno))
                            {
                                bBeAccepted = true;
                            }
                        }
                    }
                }
            }
            return bBeAccepted;
        }

        /// <summary>
        /// listview item的过滤规则，打算替换掉上面的listview的filter方式，cpu前所未有的cooling
        /// </summary>
        /// <returns></returns>
        private List<myRealTimeEventItem> GetFilteredEvents()
        {
            // Builds a new list on every call. The caller assigns it as ItemsSource, so the whole
            // list is replaced rather than a view being re-filtered.
            List<myRealTimeEventItem> lstFiltered = new List<myRealTimeEventItem>();
            try
            {
                string sType;
                string eqpNoType;
                foreach (myRealTimeEventItem item in Proxy_DataCenter.RealTimeEventList)
                {
                    if (item != null)
                    {
                        string[] levels = EventLevel.Split(',');
                        // The level test runs first here, so even equipment with an empty type
                        // list only contributes events whose level is listed in EventLevel.
                        if (!levels.Contains(item.Level.ToString()) || !dicEqpNo_CeDianTypes.Keys.Contains(item.Equipno))
                            continue;
                        if (dicEqpNo_CeDianTypes[item.Equipno].Count == 0)
                        {
                            lstFiltered.Add(item);
                        }
                        else
                        {
                            sType = string.IsNullOrEmpty(item.Type) ? string.Empty : item.Type.ToUpper();
                            eqpNoType = item.Equipno.ToString() + sType;
                            if (dicEqpNo_CeDianTypes[item.Equipno].Contains(sType))
                            {
                                if (dicEqpNoCeDianType_CeDianNos[eqpNoType].Count == 0 || dicEqpNoCeDianType_CeDianNos[eqpNoType].Contains(item.Ycyxno))
                                {
                                    lstFiltered.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            catch (SystemException e1)
            {
                // Any SystemException during the scan is logged, and the items gathered before it
                // are still returned.
                DataCenter.DataCenter.WriteLogFile("信息面板事件过滤catch:" + e1.Message);
            }
            return lstFiltered;
        }

        /// <summary>
        /// 当整个界面使用完了需要移除订阅，手动调用
        /// </summary>
        public void DettachFlowDocument()
        {
            // Clears the list binding and stops weak-event delivery. Afterwards fdsPlan is null,
            // so ResetEvents must not run again on this instance.
            lbEvtsPlan.ItemsSource = null;
            WeekEventsListManager.RemoveListener(Proxy_DataCenter.RealTimeEventList, this);
            fdsPlan.Document = null;
            fdsPlan = null;
        }

        private void ResetEvents()
        {
            // A blank config empties both dictionaries, so any later list change rebuilds an empty
            // list until a config is set again.
            if (string.IsNullOrWhiteSpace(EventsPlanConfig))
            {
                dicEqpNo_CeDianTypes.Clear();
                dicEqpNoCeDianType_CeDianNos.Clear();
                fdsPlan.Document = null;
                lbEvtsPlan.ItemsSource = null;
            }
            else
            {
                // Example: "51(C1,X1)+7/PlanNo" splits into filter "51(C1,X1)+7" and plan
                // "PlanNo". Without a '/' the whole text is the filter. With more than one '/'
                // both stay null, which hides both the plan viewer and the list.
                string[] parts = EventsPlanConfig.Split('/');
                string sPlanNo = null;
                string sEventsFilter = null;
                if (parts.Length == 1)
                {
                    sEventsFilter = parts[0];
                }
                else if (parts.Length == 2)
                {
                    sEventsFilter = parts[0];
                    sPlanNo = parts[1];
                }
                if (string.IsNullOrWhiteSpace(sPlanNo))
                {
                    fdsPlan.Visibility = Visibility.Hidden;
                    fdsPlan.Document = null;
                }
                else
                {
                    fdsPlan.Visibility = Visibility.Visible;
                    fdsPlan.Document = GWPlanButton.GetFlowDocumentOfPlanNo(sPlanNo, true);
                }
                // The hidden list keeps its previous ItemsSource. With the dictionaries cleared,
                // though, the next collection change rebuilds it empty.
                if (string.IsNullOrWhiteSpace(sEventsFilter))
                {
                    lbEvtsPlan.Visibility = Visibility.Hidden;
                    dicEqpNo_CeDianTypes.Clear();
                    dicEqpNoCeDianType_CeDianNos.Clear();
                }
                else
                {
                    lbEvtsPlan.Visibility = Visibility.Visible;
                    // Both dictionaries are replaced through out parameters from the filter text,
                    // and the list is then built once so matching events appear before the next
                    // collection change.
                    GWUserLibCommon.GetDicOfCeDianConfig(sEventsFilter, out dicEqpNo_CeDianTypes, out dicEqpNoCeDianType_CeDianNos);
                    lbEvtsPlan.ItemsSource = GetFilteredEvents();
                }
            }
        }

        /// <summary>
        /// 每次RealTimeEventList发生变化的时候，过滤出从服务器接收到的事件集合，并刷新显示界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RealTimeEventList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the whole filtered list for every kind of change (add, remove or reset) and
            // does not use the details in e.
            lbEvtsPlan.ItemsSource = GetFilteredEvents();
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Every weak event from WeekEventsListManager is handled as a collection change;
            // returning true tells the manager the event was handled.
            this.RealTimeEventList_CollectionChanged(sender, e as NotifyCollectionChangedEventArgs);
            return true;
        }

        private void ButtonConfirm_Click(object sender, RoutedEventArgs e)
        {
            // 与服务器的连接不可用时不执行确认
            if (!DataCenter.DataCenter.ProxyIsOk) return;
            // The clicked button's DataContext is taken as the event to confirm. ShowDialog blocks
            // until ConfirmWindow is closed.
            var b = sender as Button;
            var v = b.DataContext as myRealTimeEventItem;
            ConfirmWindow cw = new ConfirmWindow(v);
            cw.ShowDialog();
        }
    }

    /// <summary>
    ///     Defines the central <see cref="System.Windows.WeakEventManager"/> for the CollectionChanged event of the real-time event list.
    /// </summary>
    public class WeekEventsListManager : WeakEventManager
    {
        /// <summary>
        /// Sources must be ObservableCollectionEx&lt;myRealTimeEventItem&gt;, because
        /// StartListening and StopListening cast to that type. The base class calls StartListening
        /// when a source gets its first listener.
        /// </summary>
        public static void AddListener(Object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(Object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        public static WeekEventsListManager CurrentManager
        {
            get
            {
                // get the manager for the current thread.
                var manager = GetCurrentManager(typeof(WeekEventsListManager)) as WeekEventsListManager;

                // if no manager is present then create and set a new one.
                if (manager == null)
                {
                    manager = new WeekEventsListManager();
                    SetCurrentManager(typeof(WeekEventsListManager), manager);
                }

                return manager;
            }
        }

        protected override void StartListening(Object source)
        {
            (source as ObservableCollectionEx<myRealTimeEventItem>).CollectionChanged
                    += EventsList_CollectionChanged;
        }

        /// <summary>
        /// DeliverEvent forwards the change to the live listeners registered for this source, which
        /// is how it reaches EventsPlanUC.ReceiveWeakEvent.
        /// </summary>
        void EventsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DeliverEvent(sender, e);
        }

        /// <summary>
        /// The base class calls this when a source has no listeners left, and it undoes the
        /// subscription made in StartListening.
        /// </summary>
        protected override void StopListening(Object source)
        {
            (source as ObservableCollectionEx<myRealTimeEventItem>).CollectionChanged
                    -= EventsList_CollectionChanged;
        }
    }
}
