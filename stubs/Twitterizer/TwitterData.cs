// Stand-in for the Twitterizer library and Twitter's API: the "server side". The accounts live in
// a JSON file whose path is the appSetting "TwitterDataFile" (relative paths resolve against
// AppDomain.CurrentDomain.BaseDirectory); it is read fresh on every call. Format:
// { "<access token>": { "secret": "...", "screenName": "...", "profileImage": "http://...",
//     "followers": [ { "screenName": "...", "profileImage": "..." } ],
//     "timeline":  [ { "text": "...", "createdDate": "2015-04-30T15:44:18Z", "retweetCount": 3 } ],
//     "mentions":  [ { "text": "...", "createdDate": "...", "retweetCount": 0,
//                      "user": { "screenName": "...", "profileImage": "..." } } ] } }
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Twitterizer
{
    internal static class TwitterData
    {
        private const int PageSize = 20;
        private const int MaxLength = 140;
        private static readonly object FileLock = new object();

        private static string DataPath()
        {
            string setting = ConfigurationManager.AppSettings["TwitterDataFile"];
            if (string.IsNullOrEmpty(setting)) return null;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setting);
        }

        private static JObject Load(string path)
        {
            if (path == null || !File.Exists(path)) return null;
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        // The account for these tokens, or null (and result set) when the data or the tokens are wrong.
        private static JObject Account(JObject data, OAuthTokens tokens, out RequestResult result)
        {
            result = RequestResult.Unknown;
            if (data == null) return null;
            result = RequestResult.Unauthorized;
            // Only the access token and its secret are checked here. ConsumerKey and
            // ConsumerSecret are ignored, unlike Twitter, which refuses a request signed with
            // consumer credentials it does not know.
            if (tokens == null || tokens.AccessToken == null || tokens.AccessTokenSecret == null) return null;
            var account = data[tokens.AccessToken] as JObject;
            if (account == null || (string)account["secret"] != tokens.AccessTokenSecret) return null;
            result = RequestResult.Success;
            return account;
        }

        private static TwitterUser User(JToken user)
        {
            if (user == null || user.Type != JTokenType.Object) return null;
            return new TwitterUser { ScreenName = (string)user["screenName"], ProfileImageLocation = (string)user["profileImage"] };
        }

        private static DateTime Date(JToken value)
        {
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        // Newest first; of two statuses with the same date the later one in the file counts as newer.
        private static TwitterStatus[] Sorted(JObject account, string list, TwitterUser owner)
        {
            var items = (account[list] as JArray ?? new JArray()).OfType<JObject>().ToList();
            return items.Select((s, i) => new
                {
                    Index = i,
                    Status = new TwitterStatus
                    {
                        Text = (string)s["text"],
                        CreatedDate = Date(s["createdDate"]),
                        RetweetCount = (int?)s["retweetCount"] ?? 0,
                        User = User(s["user"]) ?? owner
                    }
                })
                .OrderByDescending(x => x.Status.CreatedDate).ThenByDescending(x => x.Index)
                .Select(x => x.Status).ToArray();
        }

        public static TwitterResponse<TwitterStatusCollection> Statuses(OAuthTokens tokens, string list)
        {
            RequestResult result;
            JObject account = Account(Load(DataPath()), tokens, out result);
            if (account == null) return TwitterResponse<TwitterStatusCollection>.Fail(result);
            var statuses = new TwitterStatusCollection();
            statuses.AddRange(Sorted(account, list, User(account)).Take(PageSize));
            return TwitterResponse<TwitterStatusCollection>.Ok(statuses);
        }

        public static TwitterResponse<TwitterUserCollection> Followers(OAuthTokens tokens)
        {
            RequestResult result;
            JObject account = Account(Load(DataPath()), tokens, out result);
            if (account == null) return TwitterResponse<TwitterUserCollection>.Fail(result);
            var users = new TwitterUserCollection();
            users.AddRange((account["followers"] as JArray ?? new JArray()).Select(User).Where(u => u != null));
            return TwitterResponse<TwitterUserCollection>.Ok(users);
        }

        public static TwitterResponse<TwitterStatus> Update(OAuthTokens tokens, string text)
        {
            lock (FileLock)
            {
                string path = DataPath();
                JObject data = Load(path);
                RequestResult result;
                JObject account = Account(data, tokens, out result);
                if (account == null) return TwitterResponse<TwitterStatus>.Fail(result);
                if (string.IsNullOrWhiteSpace(text) || text.Length > MaxLength)
                    return TwitterResponse<TwitterStatus>.Fail(RequestResult.BadRequest);
                TwitterStatus latest = Sorted(account, "timeline", null).FirstOrDefault();
                if (latest != null && latest.Text == text)
                    return TwitterResponse<TwitterStatus>.Fail(RequestResult.BadRequest);

                DateTime now = DateTime.UtcNow;
                now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)); // the file keeps whole seconds
                var timeline = account["timeline"] as JArray;
                if (timeline == null) account["timeline"] = timeline = new JArray();
                timeline.Add(new JObject
                {
                    ["text"] = text,
                    ["createdDate"] = now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    ["retweetCount"] = 0
                });
                File.WriteAllText(path, data.ToString(Formatting.Indented));
                return TwitterResponse<TwitterStatus>.Ok(
                    new TwitterStatus { Text = text, CreatedDate = now, RetweetCount = 0, User = User(account) });
            }
        }
    }
}
