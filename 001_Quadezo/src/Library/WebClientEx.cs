/*
 * A WebClient whose requests take an optional timeout and content type, applied as each request is
 * created.
 */
using System;
using System.Net;

namespace Quadezo.Library
{
    public class WebClientEx : WebClient
    {
        public string ContentType { get; set; }
        public int? Timeout { get; set; }

        public WebClientEx()
            : base()
        {
            Timeout = null;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // A null Timeout leaves the request's own default; the value is in milliseconds, as
            // WebRequest.Timeout takes it.
            request.Timeout = Timeout.HasValue ? Timeout.Value : request.Timeout;
            // A null ContentType keeps the request's own content type.
            request.ContentType = this.ContentType ?? request.ContentType;
            return request;
        }
    }
}
