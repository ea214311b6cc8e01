using System.Linq;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;

namespace Quadezo.WindowsPhone.Framework
{
    public static class IsoFileSystemExtensions
    {
        /// <summary>
        /// Writes all text to a file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="file_name"></param>
        /// <param name="text"></param>
        public static void WriteAllText(this IsolatedStorageFile file, string file_name, string text)
        {
            // CreateFile replaces any existing file with the same name. The text is written as
            // UTF-8 with no byte order mark.
            using (IsolatedStorageFileStream stream = file.CreateFile(file_name))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Writes all bytes to a file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="file_name"></param>
        /// <param name="bytes"></param>
        public static void WriteAllBytes(this IsolatedStorageFile file, string file_name, byte[] bytes)
        {
            using (IsolatedStorageFileStream stream = file.CreateFile(file_name))
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads all text from a file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="file_name"></param>
        /// <returns></returns>
        public static string ReadAllText(this IsolatedStorageFile file, string file_name)
        {
            // The file must already exist, because FileMode.Open throws otherwise.
            IsolatedStorageFileStream stream = file.OpenFile(file_name, FileMode.Open);

            var bytes = new byte[stream.Length];
            // A single Read call is trusted to fill the whole buffer. Its return count is not
            // checked.
            stream.Read(bytes, 0, bytes.Length);

            stream.Close();
            
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Read all bytes
        /// </summary>
        /// <param name="file"></param>
        /// <param name="file_name"></param>
        /// <returns></returns>
        public static byte[] ReadAllBytes(this IsolatedStorageFile file, string file_name)
        {
            IsolatedStorageFileStream stream = file.OpenFile(file_name, FileMode.Open);

            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);

            stream.Close();

            return bytes;
        }
    }


}
