/*
 * Lets the user rename one YC or YX point item and arm or disarm it. The constructor accepts
 * either item type, keeps whichever cast succeeds and makes it the DataContext. The OK handler
 * compares the form with the item's current values and sends only the differences through
 * DataCenter.proxy, then closes. The two checkboxes choose which of the two actions the OK handler
 * runs, and the constructor's flag sets which one starts checked.
 */
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using ICSharpCode.Core;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AlarmCenter.GWUserControlLibrary.EquipValue
{
    /// <summary>
    /// Interaction logic for SetWindow.xaml
    /// </summary>
    public partial class SetWindow : Window
    {
        AlarmCenter.DataCenter.myProxy_YCItem ycItem = null;
        AlarmCenter.DataCenter.myProxy_YXItem yxItem = null;
        /// <summary>
        /// Read once, when the window is created, and sent with every arm or disarm command issued
        /// from it.
        /// </summary>
        string loginUser = DataCenter.DataCenter.LoginUser.UserName;

        /// <summary>
        /// ycyxItem should be a myProxy_YCItem or myProxy_YXItem; any other object leaves both
        /// fields null, so no current name is shown and OK only closes the window. isEditName true
        /// pre-checks renaming, false pre-checks arming or disarming.
        /// </summary>
        public SetWindow(object ycyxItem, bool isEditName)
        {
            InitializeComponent();

            this.Resources.MergedDictionaries.Add(AlarmCenterTheme.ThemeResources);

            GWResourcesLocalization();

            ckbChangeName.IsChecked = isEditName;
            ckbChangeBufang.IsChecked = !isEditName;

            // Each as-cast yields null when the object is not of that type, so the null checks
            // below pick the branch.
            ycItem = ycyxItem as AlarmCenter.DataCenter.myProxy_YCItem;
            yxItem = ycyxItem as AlarmCenter.DataCenter.myProxy_YXItem;

            if (ycItem != null)
            {
                this.DataContext = ycItem;
                // The resource string is a format string whose {0} receives the item's current
                // name.
                tbOldName.Text = string.Format(ResourceService.GetString("AlarmCenter.addin.EquipListPad.CurrentName"), ycItem.m_YCNm);
            }

            if (yxItem != null)
            {
                this.DataContext = yxItem;
                tbOldName.Text = string.Format(ResourceService.GetString("AlarmCenter.addin.EquipListPad.CurrentName"), yxItem.m_YXNm);
            }
        }

        private void GWResourcesLocalization()
        {
            this.Title = ResourceService.GetString("AlarmCenter.addin.EquipValue.SetWindowTitle");
            ckbChangeName.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.ckbChangeNm");
            tbPutNewName.Text = ResourceService.GetString("AlarmCenter.addin.EquipListPad.tbPutNewName");
            ckbChangeBufang.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.ckbChangeBufang");
            rbBuFang.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.rbBuFang");
            rbCheFang.Content = ResourceService.GetString("AlarmCenter.addin.EquipListPad.rbCheFang");

            btnOK.Content = ResourceService.GetString("AlarmCenter.UI.Button.OK");
            btnCancel.Content = ResourceService.GetString("AlarmCenter.UI.Button.Cancel");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string newYCYXName = this.txNewName.Text;
            string parm;

            // IsChecked is a bool?, so comparing with true also treats an indeterminate checkbox
            // as unchecked; blank or whitespace-only names are ignored.
            if (ckbChangeName.IsChecked == true && !string.IsNullOrWhiteSpace(newYCYXName))
            {
                if (ycItem != null && newYCYXName != ycItem.m_YCNm)
                {
                    // The local item is updated first, then the new name is sent with the item's
                    // equipment and point numbers; an unchanged name sends nothing.
                    ycItem.m_YCNm = newYCYXName;
                    DataCenter.DataCenter.proxy.SetYcpNm(ycItem.m_iEquipNo, ycItem.m_iYCNo, newYCYXName);
                }

                if (yxItem != null && newYCYXName != yxItem.m_YXNm)
                {
                    yxItem.m_YXNm = newYCYXName;
                    DataCenter.DataCenter.proxy.SetYxpNm(yxItem.m_iEquipNo, yxItem.m_iYXNo, newYCYXName);
                }
            }

            // A command is sent only when the chosen radio button asks for the opposite of the
            // item's current m_Bufang state, so re-selecting the current state issues no call.
            if (ckbChangeBufang.IsChecked == true)
            {
                if (ycItem != null)
                {
                    // 布防
                    if (rbBuFang.IsChecked == true && ycItem.m_Bufang == false)
                    {
                        // For equipment 3, point 12 this gives "E3-C12"; YX items use "X" instead,
                        // as in "E3-X12".
                        parm = string.Format("E{0}-C{1}", ycItem.m_iEquipNo, ycItem.m_iYCNo);
                        // Under the ARMORDISARM command, "1" goes with the arm branch and "0" with
                        // the disarm branch below.
                        DataCenter.DataCenter.proxy.SetParm2(ycItem.m_iEquipNo, "ARMORDISARM", parm, "1", "S", loginUser);
                    }

                    // 撤防
                    if (rbCheFang.IsChecked == true && ycItem.m_Bufang == true)
                    {
                        parm = string.Format("E{0}-C{1}", ycItem.m_iEquipNo, ycItem.m_iYCNo);
                        DataCenter.DataCenter.proxy.SetParm2(ycItem.m_iEquipNo, "ARMORDISARM", parm, "0", "S", loginUser);
                    }
                }

                if (yxItem != null)
                {
                    // 布防
                    if (rbBuFang.IsChecked == true && yxItem.m_Bufang == false)
                    {
                        parm = string.Format("E{0}-X{1}", yxItem.m_iEquipNo, yxItem.m_iYXNo);
                        DataCenter.DataCenter.proxy.SetParm2(yxItem.m_iEquipNo, "ARMORDISARM", parm, "1", "S", loginUser);
                    }

                    // 撤防
                    if (rbCheFang.IsChecked == true && yxItem.m_Bufang == true)
                    {
                        parm = string.Format("E{0}-X{1}", yxItem.m_iEquipNo, yxItem.m_iYXNo);
                        DataCenter.DataCenter.proxy.SetParm2(yxItem.m_iEquipNo, "ARMORDISARM", parm, "0", "S", loginUser);
                    }
                }
            }

            // The window closes whether or not any call was made.
            this.Close();
        }
    }

}
