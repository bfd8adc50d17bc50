// Stand-in for the host program's GWWPFControls: the date-time picker, the plan document and the
// asset window. Plain WPF, no styling.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AlarmCenter.GWWPFControls
{
    /// <summary>
    /// A text box holding a date and time as yyyy-MM-dd HH:mm:ss.
    /// </summary>
    public class GWDatetimePicker : TextBox
    {
        public DateTime? Value
        {
            get
            {
                DateTime value;
                if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                {
                    return value;
                }
                return null;
            }
            set { Text = value.HasValue ? value.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty; }
        }
    }

    public class GWFlowDocument : FlowDocument
    {
    }

    public static class GWPlanButton
    {
        /// <summary>
        /// The host loads the plan's document; here it is one paragraph that names the plan.
        /// </summary>
        public static GWFlowDocument GetFlowDocumentOfPlanNo(string planNo, bool readOnly)
        {
            var doc = new GWFlowDocument();
            doc.Blocks.Add(new Paragraph(new Run(planNo)));
            return doc;
        }
    }

    public class GWZiChanWindow : Window
    {
        public GWZiChanWindow(string assetId)
        {
            Title = assetId;
        }
    }
}
