using System;
using System.IO;
using Quadezo.WindowsPhone.Framework;

namespace VoiceRecorder.SyncServer
{
    public class ServerConfiguration
    {
        public string RootFolder
        {
            get;
            set;
        }
        public void Save()
        {
            var s = ObjectExtensions.SerializeToString(this);
            File.WriteAllText("serverconfig.xml", s);
        }

        public static ServerConfiguration Load()
        {
            if (File.Exists("serverconfig.xml"))
            {
                var s = File.ReadAllText("serverconfig.xml");
                var r = s.Deserialize<ServerConfiguration>();
                return r;
            }
            else
            {
                var sr = new ServerConfiguration();
                var p = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                var f = Path.Combine(p, @"VoiceRecorder");
                if (!Directory.Exists(f))
                {
                    Directory.CreateDirectory(f);
                }
                sr.RootFolder = f;
                return sr;
            }
        }
    }
}
