/*
 * Code-behind for a WPF progress window that exposes its bar value and prompt label as properties,
 * letting a caller update both while the dialog shows.
 */
using System.Windows;
using System.Windows.Controls;

namespace DaltaRen
{
    /// <summary>
    /// ProcessDlg.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessDlg : Window
    {

        public double ProgressValue
        {
            get
            {
                return progressBar1.Value;
            }
            set
            {
                progressBar1.Value = value;
            }
        }

        public string PromptMsg
        {
            get
            {
                // Returns the string form of whatever the label's Content holds.
                return promptMsg.Content.ToString();
            }

            set
            {
                promptMsg.Content = value;
            }
        }
        public ProcessDlg()
        {
            // Must run before either property is used, because it creates progressBar1 and
            // promptMsg from the XAML.
            InitializeComponent();
        }
    }
}
