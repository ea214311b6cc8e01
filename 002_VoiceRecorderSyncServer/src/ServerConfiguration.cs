/*
 * Persists the server's root folder as serverconfig.xml in the current working directory. Load
 * reads that file back if it exists. Otherwise it returns a default that points to a VoiceRecorder
 * folder under the common Documents folder, creating the folder but not writing the file.
 */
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
            File.WriteAllText("serverconfig.xml", ObjectExtensions.SerializeToString(this));
        }

        public static ServerConfiguration Load()
        {
            if (File.Exists("serverconfig.xml"))
            {
                // The file is deserialized as it is; its folder is not checked for existence here.
                return File.ReadAllText("serverconfig.xml").Deserialize<ServerConfiguration>();
            }
            else
            {
                var config = new ServerConfiguration();
                var p = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                var f = Path.Combine(p, @"VoiceRecorder");
                if (!Directory.Exists(f))
                {
                    Directory.CreateDirectory(f);
                }
                config.RootFolder = f;
                return config;
            }
        }
    }
}
