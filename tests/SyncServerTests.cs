/*
 * Tests ServerConfiguration and the tray icon resource. The configuration test runs inside a fresh
 * temp working directory. It checks that Load without a saved file gives an existing folder named
 * VoiceRecorder and writes no file, and that Save then Load keeps the root folder. The resource
 * test checks that App_Icon, which TaskbarIconHost turns into an icon, is stored as a Bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using VoiceRecorder.SyncServer;
using Xunit;

namespace Tests
{
    public class SyncServerTests
    {
        [Fact]
        public void SaveThenLoadKeepsTheRootFolderAndLoadWithNoFileCreatesTheDefaultFolder()
        {
            // The test expects serverconfig.xml to be read and written relative to the current
            // directory. It therefore switches to an empty temp directory and restores the
            // previous one in finally.
            var previous = Environment.CurrentDirectory;
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Environment.CurrentDirectory = dir;
            try
            {
                // There is no config file yet, so Load must fall back to the default folder,
                // create it and leave the file unwritten.
                var created = ServerConfiguration.Load();
                Assert.Equal("VoiceRecorder", Path.GetFileName(created.RootFolder));
                Assert.True(Directory.Exists(created.RootFolder));
                Assert.False(File.Exists("serverconfig.xml"));

                // The saved path need not exist, and Load must return it unchanged.
                new ServerConfiguration { RootFolder = "/recordings/sync" }.Save();
                Assert.True(File.Exists(Path.Combine(dir, "serverconfig.xml")));
                Assert.Equal("/recordings/sync", ServerConfiguration.Load().RootFolder);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                // The recursive delete removes the temp directory together with the saved config
                // file.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheTrayIconBitmapIsEmbeddedInTheProgram()
        {
            // The resource base name is looked up in the assembly that holds ServerConfiguration.
            var resources = new ResourceManager("VoiceRecorder.SyncServer.Properties.Resources", typeof(ServerConfiguration).Assembly);
            Assert.IsType<Bitmap>(resources.GetObject("App_Icon"));
        }
    }
}
