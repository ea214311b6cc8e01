/*
 * Shows a message next to the machine's host name; Main uses it to report a startup failure. Its
 * folder handler stores the picked folder in the shared configuration and saves it, but only the
 * host-name label is refreshed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace VoiceRecorder.SyncServer
{
    public partial class InformationWindow : Window
    {
        public InformationWindow(string message)
        {
            InitializeComponent();
            Loaded += InformationWindow_Loaded;
            // The message is shown exactly as given; it is set after InitializeComponent so that
            // txt_message exists.
            txt_message.Text = message;
        }

        private void link_norlalio_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("iexplore.exe", "http://www.recorder-vendor.example");
        }

        private void link_supportsite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("iexplore.exe",
                "http://www.recorder-vendor.example/Default.aspx#/views/DetailsBasePage.xaml?target=/views/detailpages/blankdetail.xaml?subpage=/views/detailpages/blankpages/configurevoicerecorder.xaml");
        }

        private void btn_browse_Click(object sender, RoutedEventArgs e)
        {
            var f = new System.Windows.Forms.FolderBrowserDialog();
            f.ShowNewFolderButton = true;
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Program.CurrentConfig.RootFolder = f.SelectedPath;
                Program.CurrentConfig.Save();
                DisplayConfigInfo();
            }
        }

        void InformationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayConfigInfo();
        }

        private void DisplayConfigInfo()
        {
            // Main sets HostName first. If Dns.GetHostName itself failed, HostName is null and the
            // label shows only the prefix.
            lbl_computername.Content = "Computer Name: " + Program.HostName;
        }
    }
}
