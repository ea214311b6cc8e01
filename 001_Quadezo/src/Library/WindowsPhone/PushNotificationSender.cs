using System;
using System.Net;
using System.IO;
using System.Security;
using System.Text;

namespace Quadezo.Library.WindowsPhone
{
    /// <summary>
    /// Posts notifications to a phone push channel URL. Each method returns true only on HTTP 200,
    /// and false on any other status or exception.
    /// </summary>
    public class PushNotificationSender
    {
        public static bool SendToastNotification(string channel_url, string line1, string line2)
        {
            try
            {
                // Create Toast notification Message in XML format
                string raw = @"<?xml version=""1.0"" encoding=""utf-8""?>
            <wp:Notification xmlns:wp=""WPNotification"">
                <wp:Toast>
                    <wp:Text1>{0}</wp:Text1>
                    <wp:Text2>{1}</wp:Text2>
                </wp:Toast>
            </wp:Notification>";

                // The lines are XML-escaped before insertion, so characters like '<' or '&' cannot
                // break the payload.
                string notification_string = string.Format(raw, SecurityElement.Escape(line1), SecurityElement.Escape(line2)); //replace 0 and 1 with text line 1 and 2

                // Create a Web request for the Channel URI
                HttpWebRequest sendNotificationRequest = (HttpWebRequest)WebRequest.Create(channel_url);
                sendNotificationRequest.Method = "POST";
                sendNotificationRequest.Headers = new WebHeaderCollection();
                sendNotificationRequest.ContentType = "text/xml";
                // Set the notification payload to send toast
                sendNotificationRequest.Headers.Add("X-MessageID", Guid.NewGuid().ToString());
                sendNotificationRequest.Headers.Add("X-WindowsPhone-Target", "toast");
                // Class "2" goes with toast targets, "1" with tile ("token") targets and "3" with
                // raw payloads.
                sendNotificationRequest.Headers.Add("X-NotificationClass", "2");

                // Get a byte array with UTF8 characters
                byte[] notificationMessage = new UTF8Encoding().GetBytes(notification_string);
                // Set the content length in the request headers
                sendNotificationRequest.ContentLength = notificationMessage.Length;
                // Write the toast payload as a byte array into request body
                using (Stream requestStream = sendNotificationRequest.GetRequestStream())
                    requestStream.Write(notificationMessage, 0, notificationMessage.Length);

                // Use the response object to check the HTTP response from the push service
                using (HttpWebResponse response = (HttpWebResponse)sendNotificationRequest.GetResponse())
                {
                    // Check the response status from the push service
                    HttpStatusCode statusCode = response.StatusCode;
                    // A 200 reply still carries status headers that may say the message was dropped or
                    // the subscription expired. They are read here but do not affect the result.
                    if (statusCode == HttpStatusCode.OK)
                    {
                        // X-NotificationStatus - Received, Dropped, QueueFull, Suppressed
                        var notificationStatus = response.Headers["X-NotificationStatus"];

                        // X-SubscriptionStatus - Active, Expired
                        var notificationSubscriptionStatus = response.Headers["X-SubscriptionStatus"];

                        // X-DeviceConnectionStatus - Connected, InActive or Temporarily Connected
                        var deviceConnectionStatus = response.Headers["X-DeviceConnectionStatus"];

                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// With the default image_url, the tile is sent with an empty BackgroundImage element.
        /// </summary>
        public static bool SendTileNotification(string channel_url, int count, string title, string image_url = "")
        {
            try
            {
                string raw = @"<?xml version=""1.0"" encoding=""utf-8""?>
            <wp:Notification xmlns:wp=""WPNotification"">
                <wp:Tile>
                  <wp:BackgroundImage>{0}</wp:BackgroundImage>
                  <wp:Count>{1}</wp:Count>
                  <wp:Title>{2}</wp:Title>
                </wp:Tile>
            </wp:Notification>";

                // The count is inserted with the current culture's number format.
                string notification_string = string.Format(raw, SecurityElement.Escape(image_url), count, SecurityElement.Escape(title)); //replace 0, 1 and 2 with image, count and title

                // Create a Web request for the Channel URI
                HttpWebRequest sendNotificationRequest = (HttpWebRequest)WebRequest.Create(channel_url);
                sendNotificationRequest.Method = "POST";
                sendNotificationRequest.Headers = new WebHeaderCollection();
                sendNotificationRequest.ContentType = "text/xml";
                sendNotificationRequest.Headers.Add("X-MessageID", Guid.NewGuid().ToString());

                // Set the notification payload to send tile
                sendNotificationRequest.Headers.Add("X-WindowsPhone-Target", "token");
                sendNotificationRequest.Headers.Add("X-NotificationClass", "1");

                // Get a byte array with UTF8 characters
                byte[] notificationMessage = new UTF8Encoding().GetBytes(notification_string);
                // Set the content length in the request headers
                sendNotificationRequest.ContentLength = notificationMessage.Length;
                // Write the tile payload as a byte array into request body
                using (Stream requestStream = sendNotificationRequest.GetRequestStream())
                    requestStream.Write(notificationMessage, 0, notificationMessage.Length);

                // Use the response object to check the HTTP response from the push service
                using (HttpWebResponse response = (HttpWebResponse)sendNotificationRequest.GetResponse())
                {
                    // Check the response status from the push service
                    HttpStatusCode statusCode = response.StatusCode;
                    if (statusCode == HttpStatusCode.OK)
                    {
                        // X-NotificationStatus - Received, Dropped, QueueFull, Suppressed
                        var notificationStatus = response.Headers["X-NotificationStatus"];

                        // X-SubscriptionStatus - Active, Expired
                        var notificationSubscriptionStatus = response.Headers["X-SubscriptionStatus"];

                        // X-DeviceConnectionStatus - Connected, InActive or Temporarily Connected
                        var deviceConnectionStatus = response.Headers["X-DeviceConnectionStatus"];

                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The raw bytes are sent as-is with no content type. A null data array throws and the
        /// method returns false.
        /// </summary>
        public static bool SendRawNotification(string channel_url, byte[] data)
        {
            try
            {
                // Create a Web request for the Channel URI
                HttpWebRequest sendNotificationRequest = (HttpWebRequest)WebRequest.Create(channel_url);
                sendNotificationRequest.Method = "POST";
                sendNotificationRequest.Headers = new WebHeaderCollection();
                sendNotificationRequest.Headers.Add("X-MessageID", Guid.NewGuid().ToString());

                // Set the notification payload to send raw
                sendNotificationRequest.Headers.Add("X-NotificationClass", "3");

                // Set the content length in the request headers
                sendNotificationRequest.ContentLength = data.Length;
                // Write the raw payload as a byte array into request body
                using (Stream requestStream = sendNotificationRequest.GetRequestStream())
                    requestStream.Write(data, 0, data.Length);

                // Use the response object to check the HTTP response from the push service
                using (HttpWebResponse response = (HttpWebResponse)sendNotificationRequest.GetResponse())
                {
                    // Check the response status from the push service
                    HttpStatusCode statusCode = response.StatusCode;
                    if (statusCode == HttpStatusCode.OK)
                    {
                        // X-NotificationStatus - Received, Dropped, QueueFull, Suppressed
                        var notificationStatus = response.Headers["X-NotificationStatus"];

                        // X-SubscriptionStatus - Active, Expired
                        var notificationSubscriptionStatus = response.Headers["X-SubscriptionStatus"];

                        // X-DeviceConnectionStatus - Connected, InActive or Temporarily Connected
                        var deviceConnectionStatus = response.Headers["X-DeviceConnectionStatus"];

                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }

    
}
