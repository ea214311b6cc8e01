/*
 * Hosts the sync service over plain HTTP with WCF and writes incoming audio as .wav files under
 * the configured folder. Main fills the static host name and configuration, creates the taskbar
 * icon host and the settings window, opens the service, then runs a Windows Forms message loop.
 * Any exception during startup shows InformationWindow with its message instead. Each service
 * instance copies the root folder when it is constructed, so a later folder change affects only
 * instances created after it.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.Description;
using Quadezo.Library;
using System.Net;

namespace VoiceRecorder.SyncServer
{
    /// <summary>
    /// BasicHttpBinding carries no sessions, so WCF creates a new instance for each call despite
    /// PerSession.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Program : ISyncServer
    {
        static ConfigWindow _config;
        string _folder;
        internal static ServerConfiguration CurrentConfig
        {
            get;
            set;
        }
        internal static string HostName
        {
            get;
            private set;
        }

        public Program()
        {
            // CurrentConfig must already be loaded, which Main does before opening the host.
            _folder = CurrentConfig.RootFolder;
        }

        [STAThread]
        static void Main()
        {
            try
            {
                HostName = Dns.GetHostName();
                CurrentConfig = ServerConfiguration.Load();
                new TaskbarIconHost();
                ServiceHost serviceHost = new ServiceHost(typeof(Program));
                ServiceMetadataBehavior smb = new ServiceMetadataBehavior
                {
                    HttpGetEnabled = true,
                    HttpGetUrl = new Uri("http://localhost/sync/wsdl")
                };
                serviceHost.Description.Behaviors.Add(smb);
                // There is no transport security, and every size limit is raised to int.MaxValue
                // so that large audio byte arrays stay within the default quotas.
                BasicHttpBinding interopBinding = new BasicHttpBinding(BasicHttpSecurityMode.None);
                interopBinding.MaxBufferSize = int.MaxValue;
                interopBinding.MaxReceivedMessageSize = int.MaxValue;
                interopBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;

                serviceHost.AddServiceEndpoint(typeof(ISyncServer), interopBinding, "http://localhost/sync");
                serviceHost.Open();
                _config = new ConfigWindow();
                _config.Show();

                // Blocks until Application.Exit is called from the settings window's stop link.
                System.Windows.Forms.Application.Run();
            }
            catch (Exception ex)
            {
                var app = new System.Windows.Application();
                app.Run(new InformationWindow(ex.Message));
            }
        }
        public void Test()
        {
        }

        public void Sync(string file_name, byte[] data)
        {
            WriteToSyncFile(file_name, data, FileMode.Append);
        }

        // Chunk 0 starts the recording afresh; every later chunk is appended to it.
        public void Sync2(string filename, int sequence, byte[] data)
        {
            WriteToSyncFile(filename, data, sequence == 0 ? FileMode.Create : FileMode.Append);
        }

        private void WriteToSyncFile(string file_name, byte[] data, FileMode mode)
        {
            // Spaces and colons become underscores, and .wav is appended; for example, "10:30
            // memo" becomes "10_30_memo.wav" inside the folder.
            string path = _folder + @"\" + file_name.Replace(' ', '_').Replace(':', '_') + ".wav";
            string basePath = Path.GetFullPath(_folder + @"\");
            // The trailing backslash stops a sibling folder from matching; for example,
            // "C:\Sync2\a.wav" must not pass for the root "C:\Sync".
            if (!basePath.EndsWith(@"\"))
            {
                basePath += @"\";
            }
            string fullPath = Path.GetFullPath(path);
            // Comparing the resolved full paths rejects names such as "..\x" that would climb out
            // of the folder.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must refer to a file inside the sync folder.", "file_name");
            }
            // Create truncates an existing file, and Append creates a missing file or writes at
            // its end.
            using (var fs = File.Open(fullPath, mode))
                fs.Write(data, 0, data.Length);
        }

        // A client may move the sync folder only to a folder inside the one it is in now.
        public void SetSyncFolder(string folder)
        {
            // Checks against this instance's _folder; the backslash on both sides lets the current
            // folder itself pass.
            if (!(Path.GetFullPath(folder) + @"\").StartsWith(Path.GetFullPath(_folder + @"\"), StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The folder must be inside the sync folder.", "folder");
            }
            CurrentConfig.RootFolder = folder;
        }

        internal static void ShowOptions()
        {
            // Places the window in the bottom-right corner of the primary screen's working area,
            // then makes it visible.
            _config.Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - _config.Width;
            _config.Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - _config.Height;
            _config.Opacity = 1;
        }

    }
}
