/*
 * Tests the stream, storage, serialization and time-formatting extension helpers, each test
 * working on its own data. The chunking test reads a five-byte temp file in two-byte chunks and
 * also checks the completion callback and that the stream ends up closed. The storage test
 * round-trips text and bytes through the user isolated store and then deletes its files. The
 * serialization test checks that the string form survives a round trip and matches the UTF-8
 * bytes. The time test checks 24- and 12-hour TimeSpan output and a DateTime pattern under the
 * invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using Quadezo.WindowsPhone.Framework;
using VoiceRecorder.SyncServer;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ChunksAFileAndCallsTheCompletedActionOnceAllAreRead()
        {
            // Five bytes at chunk size 2 give the split 2 + 2 + 1. The finally block removes the
            // file even when an assertion fails.
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });
            try
            {
                var completed = 0;
                var file = File.OpenRead(path);
                // ToArray turns each chunk into an array so the chunks can be compared after
                // enumeration has ended.
                var chunks = file.ChunkFileAsEnumerable(2, () => completed++).Select(c => c.ToArray()).ToList();
                Assert.Equal(new byte[] { 1, 2 }, chunks[0]);
                Assert.Equal(new byte[] { 3, 4 }, chunks[1]);
                // The last chunk is short and holds only the single leftover byte, not a padded
                // buffer.
                Assert.Equal(new byte[] { 5 }, chunks[2]);
                Assert.Equal(3, chunks.Count);
                // The callback must run exactly once, after the last chunk, and not once per
                // chunk.
                Assert.Equal(1, completed);
                // Running the enumeration to its end is expected to close the stream.
                Assert.False(file.CanRead);

                var enumerator = File.OpenRead(path).ChunkFile(4);
                Assert.True(enumerator.MoveNext());
                // The enumerator form gives the first four bytes on its first MoveNext.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, enumerator.Current);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WritesTextAndBytesToIsolatedStorageAndReadsThemBack()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // The longer text goes in first, so the shorter second write proves the file is
                // replaced and no tail of the old text remains.
                store.WriteAllText("quadezo-test.txt", "longer text first");
                // The é character checks that non-ASCII text survives the round trip.
                store.WriteAllText("quadezo-test.txt", "h\u00e9llo");
                Assert.Equal("h\u00e9llo", store.ReadAllText("quadezo-test.txt"));
                // The bytes 0 and 255 cover both ends of the byte range.
                store.WriteAllBytes("quadezo-test.bin", new byte[] { 0, 1, 255 });
                Assert.Equal(new byte[] { 0, 1, 255 }, store.ReadAllBytes("quadezo-test.bin"));
                store.DeleteFile("quadezo-test.txt");
                store.DeleteFile("quadezo-test.bin");
            }
        }

        [Fact]
        public void SerializesAnObjectAndBack()
        {
            var packet = new DataPacket { FileName = "memo 1", Sequence = 7 };
            var xml = packet.SerializeToString();
            var back = xml.Deserialize<DataPacket>();
            Assert.Equal("memo 1", back.FileName);
            Assert.Equal(7, back.Sequence);
            Assert.Equal(xml, Encoding.UTF8.GetString(packet.ToBytes()));
        }

        [Fact]
        public void FormatsTimesIn24And12HourFormsAndDateTimes()
        {
            // Arguments are days, hours, minutes, seconds and milliseconds: 14 h 4 min 5 s 7 ms.
            var time = new TimeSpan(0, 14, 4, 5, 7);
            Assert.Equal("14:04:05", time.ToFormatedString());
            // With false the 12-hour form turns hour 14 into 02, and the milliseconds are dropped
            // as in the 24-hour form.
            Assert.Equal("02:04:05", time.ToFormatedString(false));
            // A morning hour stays as it is and is padded: 9 becomes 09.
            Assert.Equal("09:30:00", new TimeSpan(9, 30, 0).ToFormatedString(false));

            var culture = CultureInfo.CurrentCulture;
            // Switching to the invariant culture keeps the expected text independent of the
            // machine's settings. The finally block restores the previous culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The expected text has the form hours:minutes.seconds.milliseconds. The 7 ms show
                // as 07, and no date part appears.
                Assert.Equal("14:04.05.07", new DateTime(2020, 1, 1, 14, 4, 5, 7).ToFormatedString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
