/*
 * Reads a FileStream lazily and in order as byte-array chunks, exposed either as an enumerator or
 * as an enumerable, with one variant also running a callback afterwards. Each method reads until
 * Read returns zero and then closes the stream, so the stream is closed only if the caller
 * enumerates to the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Quadezo.WindowsPhone.Framework
{
    public static class FileStreamExtensions
    {
        /// <summary>
        /// The same array is yielded on every full step and refilled in place, so a caller must copy
        /// it before advancing. A shorter last chunk comes in an array of its own.
        /// </summary>
        public static IEnumerator<byte[]> ChunkFile(this FileStream file, int buffer_size)
        {
            var buffer = new byte[buffer_size];
            int read_count = 0;
            do
            {
                read_count = file.Read(buffer, 0, buffer.Length);
                // Example: with buffer_size 4 on a 10-byte file, two full reads yield the shared
                // 4-byte buffer, then a 2-byte read yields a new array.
                if (read_count != 0)
                    yield return read_count == buffer.Length ? buffer : buffer.Take(read_count).ToArray();
            }
            while (read_count != 0);
            
            file.Close();
        }

        /// <summary>
        /// Full chunks reuse one array here too, so a caller must copy each one before moving to
        /// the next.
        /// </summary>
        public static IEnumerable<byte[]> ChunkFileAsEnumerable(this FileStream file, int buffer_size)
        {
            var buffer = new byte[buffer_size];
            int read_count = 0;
            do
            {
                read_count = file.Read(buffer, 0, buffer.Length);
                if (read_count != 0)
                    yield return read_count == buffer.Length ? buffer : buffer.Take(read_count).ToArray();
            }
            while (read_count != 0);

            file.Close();
        }

        public static IEnumerable<byte[]> ChunkFileAsEnumerable(this FileStream file, int buffer_size, Action CompletedAction)
        {
            var buffer = new byte[buffer_size];
            int read_count = 0;
            do
            {
                read_count = file.Read(buffer, 0, buffer.Length);
                if (read_count != 0)
                    yield return read_count == buffer.Length ? buffer : buffer.Take(read_count).ToArray();
            }
            while (read_count != 0);

            file.Close();
            // Runs only after the stream has been closed, and only when enumeration reaches the
            // end; a null action is skipped.
            if (CompletedAction != null)
                CompletedAction();
        }
    }
}
