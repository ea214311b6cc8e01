using System;
using System.Drawing;
using System.Windows.Forms;

namespace VoiceRecorder.SyncServer
{
    /// <summary>
    /// The program's tray icon. It stays while the WinForms message loop runs, and a click on it
    /// brings up the config window.
    /// </summary>
    public class TaskbarIconHost
    {
        NotifyIcon _icon;

        public TaskbarIconHost()
        {
            _icon = new NotifyIcon();
            _icon.Icon = Icon.FromHandle(Properties.Resources.App_Icon.GetHicon());
            _icon.Text = "Voice Recorder Sync Server";
            _icon.Click += icon_Click;
            _icon.Visible = true;
            System.Windows.Forms.Application.ApplicationExit += Application_ApplicationExit;
        }

        void icon_Click(object sender, EventArgs e)
        {
            Program.ShowOptions();
        }

        void Application_ApplicationExit(object sender, EventArgs e)
        {
            _icon.Dispose();
        }
    }
}
