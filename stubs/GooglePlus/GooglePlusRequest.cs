// Stand-in for the Google+ API: answers GET people/{id}/activities/public from a local JSON file.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GooglePlus
{
    public class GooglePlusRequest : WebRequest
    {
        public const string DataFileSetting = "GooglePlusDataFile";
        private readonly Uri uri;
        private WebHeaderCollection headers = new WebHeaderCollection();

        public GooglePlusRequest(Uri uri) { this.uri = uri; Method = "GET"; Timeout = 100000; }

        public override Uri RequestUri { get { return uri; } }
        public override string Method { get; set; }
        public override WebHeaderCollection Headers { get { return headers; } set { headers = value; } }
        public override string ContentType { get; set; }
        public override long ContentLength { get; set; }
        public override int Timeout { get; set; }

        public override WebResponse GetResponse()
        {
            // Path: /plus/v1/people/{id}/activities/public
            string[] seg = uri.AbsolutePath.Trim('/').Split('/');
            if (seg.Length != 6 || seg[2] != "people" || seg[4] != "activities" || seg[5] != "public")
                throw Error(404, "Not Found");
            string personId = Uri.UnescapeDataString(seg[3]);

            // Without maxResults every activity is returned, and 0 is accepted, unlike the Google+
            // API, which took 1 to 100 with a default of 20.
            int max = int.MaxValue;
            string maxText = HttpUtility.ParseQueryString(uri.Query)["maxResults"];
            if (maxText != null && (!int.TryParse(maxText, out max) || max < 0))
                throw Error(400, "Bad Request");

            JObject data = ReadData();
            JArray activities = data[personId] as JArray;
            if (activities == null)
                throw Error(404, "Not Found");

            var items = activities.OrderByDescending(a => PublishedOf(a)).Take(max);
            // The answer holds only items and never a nextPageToken, so a caller never gets a
            // second page.
            string json = new JObject(new JProperty("items", new JArray(items))).ToString(Formatting.None);
            return new GooglePlusResponse(uri, Encoding.UTF8.GetBytes(json));
        }

        private static JObject ReadData()
        {
            string path = ConfigurationManager.AppSettings[DataFileSetting];
            if (string.IsNullOrEmpty(path))
                throw new WebException("appSetting " + DataFileSetting + " is not set", WebExceptionStatus.ConnectFailure);
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            using (var reader = new JsonTextReader(new StreamReader(path, Encoding.UTF8)))
            {
                reader.DateParseHandling = DateParseHandling.None; // keep "published" text as written
                return JObject.Load(reader);
            }
        }

        private static DateTimeOffset PublishedOf(JToken activity)
        {
            DateTimeOffset when;
            var text = activity is JObject ? (string)activity["published"] : null;
            return DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out when) ? when : DateTimeOffset.MinValue;
        }

        private static WebException Error(int code, string text)
        {
            return new WebException("The remote server returned an error: (" + code + ") " + text + ".",
                WebExceptionStatus.ProtocolError);
        }
    }

    public class GooglePlusResponse : WebResponse
    {
        private readonly Uri uri;
        private readonly byte[] body;
        private readonly WebHeaderCollection headers = new WebHeaderCollection();

        public GooglePlusResponse(Uri uri, byte[] body)
        {
            this.uri = uri;
            this.body = body;
            headers["Content-Type"] = ContentType;
        }

        public override Uri ResponseUri { get { return uri; } }
        public override long ContentLength { get { return body.Length; } set { } }
        public override string ContentType { get { return "application/json; charset=UTF-8"; } set { } }
        public override WebHeaderCollection Headers { get { return headers; } }
        public override Stream GetResponseStream() { return new MemoryStream(body, false); }
        public override void Close() { }
    }
}
