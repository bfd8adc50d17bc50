/*
 * Shows the points described by a config string in ucEquipValue. A non-blank title becomes the
 * header; otherwise the config is parsed and, when it names exactly one equipment, that
 * equipment's name is used.
 */
using System.Windows;
using System.Xaml;
using System.Windows.Controls;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;
using System.Linq;
using ICSharpCode.Core;
using System.Windows.Input;
using System.Collections.Generic;
using AlarmCenter.GWUserControlLibrary;
using System.Windows.Documents;
using AlarmCenter.GWWpfCustomControlLibrary;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// GWPageEquipValue.xaml 的交互逻辑
    /// </summary>
    public partial class GWPageEquipValue : GWPageContentControl
    {
        public GWPageEquipValue(string title, string ceDianConfig)
        {
            InitializeComponent();

            if(!string.IsNullOrWhiteSpace(title))
            {
                this.HeaderText = title;
            }
            else
            {
                Dictionary<int, List<string>> dicEqpNo_CeDianTypes;
                Dictionary<string, List<int>> dicEqpNoCeDianType_CeDianNos;

                GWUserLibCommon.GetDicOfCeDianConfig(ceDianConfig, out dicEqpNo_CeDianTypes, out dicEqpNoCeDianType_CeDianNos);

                // With zero or several equipments the header is left unchanged.
                if (dicEqpNo_CeDianTypes.Count == 1)
                {
                    int equipNo = dicEqpNo_CeDianTypes.First().Key;
                    string equipName = Proxy_DataCenter.EqpItemDict[equipNo].EquipItem.m_EquipNm;

                    this.HeaderText = equipName;
                }                
            }

            // The config reaches the control in every case, after the header has been chosen.
            this.ucEquipValue.CeDianConfig = ceDianConfig;
        }
    }
}
