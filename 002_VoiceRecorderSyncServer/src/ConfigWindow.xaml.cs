/*
 * Shows and edits the sync server's settings. On load, and after a folder is picked, it copies the
 * shared configuration's root folder and the host name into the window, and a picked folder is
 * saved to disk at once. Closing only makes the window transparent, so Program.ShowOptions can
 * show it again, while the stop link ends the whole process.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace VoiceRecorder.SyncServer
{
    public partial class ConfigWindow : Window
    {
        public ConfigWindow()
        {
            InitializeComponent();
            // Handlers are attached only after InitializeComponent, because the named controls
            // exist only once it has run.
            Loaded += ConfigWindow_Loaded;
            link_close.Click += link_close_Click;
            btn_browse.Click += btn_browse_Click;
            link_stop.Click += link_stop_Click;
            link_norlalio.Click += link_norlalio_Click;
        }

        void link_stop_Click(object sender, RoutedEventArgs e)
        {
            // Exits the Windows Forms message loop that Main runs, which ends the application.
            System.Windows.Forms.Application.Exit();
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
                // Only the shared configuration changes here; a service instance that already
                // exists keeps the folder it copied when it was created.
                Program.CurrentConfig.RootFolder = f.SelectedPath;
                Program.CurrentConfig.Save();
                DisplayConfigInfo();
            }
        }

        void link_close_Click(object sender, RoutedEventArgs e)
        {
            // Hiding by opacity instead of Close keeps this window object usable, so ShowOptions
            // can make it visible again.
            this.Opacity = 0;
        }

        void ConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayConfigInfo();
        }

        private void DisplayConfigInfo()
        {
            txt_folderpath.Text = Program.CurrentConfig.RootFolder;
            lbl_computername.Content = "Computer Name: " + Program.HostName;
        }
    }
}
