/*
 * Tests WebClientEx and PushNotificationSender against LocalServer, which records the last
 * request's headers and body. One test checks that an explicit content type is sent and that a
 * form upload gets the form type when none is set. Others check that toast, tile and raw sends
 * carry their target and class headers, escape text into the XML, and return true on a 200 answer.
 * Repeated sends to one channel must each get through, and a non-OK status or an unreachable URL
 * must give false.
 */
using System.Collections.Specialized;
using System.Text;
using Quadezo.Library;
using Quadezo.Library.WindowsPhone;
using Xunit;

namespace Tests
{
    public class WebClientExTests
    {
        [Fact]
        public void SendsTheContentTypeItIsGivenAndKeepsTheFormTypeWhenGivenNone()
        {
            // ContentType and Timeout are set through the initializer.
            using (var server = new LocalServer())
            using (var client = new WebClientEx { ContentType = "application/json", Timeout = 5000 })
            {
                client.UploadString(server.Url, "{}");
                // The server reads Headers only after its requests have arrived, so the asserts
                // also wait for the upload to be received.
                Assert.Equal("application/json", server.Headers["Content-Type"]);
                Assert.Equal("{}", server.Body);
            }

            // A second client leaves ContentType unset, so the form upload must still be labelled
            // as form data.
            using (var server = new LocalServer())
            using (var client = new WebClientEx())
            {
                client.UploadValues(server.Url, new NameValueCollection { { "name", "a b" } });
                Assert.Equal("application/x-www-form-urlencoded", server.Headers["Content-Type"]);
                // The space in "a b" arrives form-encoded as +.
                Assert.Equal("name=a+b", server.Body);
            }
        }
    }

    public class PushNotificationSenderTests
    {
        [Fact]
        public void ToastTileAndRawReachTheChannelWithTheirHeaders()
        {
            using (var server = new LocalServer())
            {
                // The text contains & and <>, so the asserts below check that these arrive escaped
                // inside the XML.
                Assert.True(PushNotificationSender.SendToastNotification(server.Url, "Tom & Jerry", "<new>"));
                Assert.Equal("toast", server.Headers["X-WindowsPhone-Target"]);
                // A toast goes to the "toast" target with class 2.
                Assert.Equal("2", server.Headers["X-NotificationClass"]);
                Assert.Equal("text/xml", server.Headers["Content-Type"]);
                Assert.Contains("<wp:Text1>Tom &amp; Jerry</wp:Text1>", server.Body);
                Assert.Contains("<wp:Text2>&lt;new&gt;</wp:Text2>", server.Body);
            }

            using (var server = new LocalServer())
            {
                // The tile carries a count of 3, a title with & and a background image name.
                Assert.True(PushNotificationSender.SendTileNotification(server.Url, 3, "A&B", "tile.png"));
                Assert.Equal("token", server.Headers["X-WindowsPhone-Target"]);
                // A tile goes to the "token" target with class 1.
                Assert.Equal("1", server.Headers["X-NotificationClass"]);
                Assert.Contains("<wp:BackgroundImage>tile.png</wp:BackgroundImage>", server.Body);
                Assert.Contains("<wp:Count>3</wp:Count>", server.Body);
                Assert.Contains("<wp:Title>A&amp;B</wp:Title>", server.Body);
            }

            using (var server = new LocalServer())
            {
                // The raw payload must arrive byte for byte as given. Only class 3 and the
                // presence of a message ID header are checked.
                Assert.True(PushNotificationSender.SendRawNotification(server.Url, Encoding.UTF8.GetBytes("raw data")));
                Assert.Equal("3", server.Headers["X-NotificationClass"]);
                Assert.NotNull(server.Headers["X-MessageID"]);
                Assert.Equal("raw data", server.Body);
            }
        }

        [Fact]
        public void SendsOneAfterAnotherToTheSameChannel()
        {
            // Two sends of each kind, then one more: a kind that held on to its replies would use up
            // the two connections allowed to one host, and the send after it would time out.
            using (var server = new LocalServer(requests: 7))
            {
                for (var round = 0; round < 2; round++)
                {
                    Assert.True(PushNotificationSender.SendToastNotification(server.Url, "a", "b"));
                    // This tile send uses the overload without an image and uses the loop round as
                    // the count.
                    Assert.True(PushNotificationSender.SendTileNotification(server.Url, round, "t"));
                    Assert.True(PushNotificationSender.SendRawNotification(server.Url, new byte[] { 1 }));
                }
                Assert.True(PushNotificationSender.SendToastNotification(server.Url, "a", "b"));
            }
        }

        [Fact]
        public void ReturnsFalseWhenTheChannelDoesNotAnswerOk()
        {
            // A 404 from a running server gives false.
            using (var server = new LocalServer(404))
                Assert.False(PushNotificationSender.SendToastNotification(server.Url, "a", "b"));
            // Nothing listens at FreeUrl, so the connection itself fails, and the send is expected
            // to return false rather than throw.
            Assert.False(PushNotificationSender.SendTileNotification(LocalServer.FreeUrl(), 1, "t"));
            Assert.False(PushNotificationSender.SendRawNotification(LocalServer.FreeUrl(), new byte[] { 1 }));
        }
    }
}
