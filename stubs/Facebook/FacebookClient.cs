// Stand-in for the Facebook C# SDK and the Graph API: FacebookClient answers Graph calls from a
// local JSON file named by the appSetting "FacebookGraphFile" (format in the repository's README.md), read afresh
// on every call. Results are Newtonsoft JObjects, used by the callers as dynamic.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        public const string GraphFileSetting = "FacebookGraphFile";
        private static readonly object FileLock = new object();
        private readonly string accessToken;

        public FacebookClient(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>
        /// Unlike the SDK, which sends the request to the Graph API over HTTPS, this answers from
        /// the file only {id} (with or without fields), {id}/feed and {id}/tagged, with me standing
        /// for the token's node; any other path throws FacebookApiException.
        /// </summary>
        public object Get(string path)
        {
            lock (FileLock)
            {
                JObject graph = Load();
                string me = NodeOfToken(graph);
                string query;
                string[] parts = SplitPath(path, me, out query);
                Dictionary<string, string> args = ParseQuery(query);
                JObject node = Node(graph, parts[0]);
                if (parts.Length == 1)
                    return NodeAnswer(parts[0], node, args);
                if (parts.Length == 2 && (parts[1] == "feed" || parts[1] == "tagged"))
                    return Page(parts[0], parts[1], node[parts[1]] as JArray, args);
                throw new FacebookApiException("Unknown path: " + path);
            }
        }

        public object Post(string path, object parameters)
        {
            lock (FileLock)
            {
                JObject graph = Load();
                string me = NodeOfToken(graph);
                string query;
                string[] parts = SplitPath(path, me, out query);
                if (parts.Length != 2 || parts[1] != "feed")
                    throw new FacebookApiException("Unsupported post path: " + path);
                JObject node = Node(graph, parts[0]);
                var dict = parameters as IDictionary<string, object>;
                object message = null;
                // Posting needs a non-empty message here, whereas the Graph API also accepts a
                // feed post made of a link alone. Other parameters are ignored, and the new post
                // starts with zero comments and likes.
                if (dict == null || !dict.TryGetValue("message", out message) || string.IsNullOrEmpty(message as string))
                    throw new FacebookApiException("(#100) A message is required to post.");
                var feed = node["feed"] as JArray;
                if (feed == null)
                    node["feed"] = feed = new JArray();
                string id = parts[0] + "_" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
                feed.Add(new JObject(
                    new JProperty("id", id),
                    new JProperty("message", (string)message),
                    new JProperty("from", new JObject(new JProperty("id", parts[0]), new JProperty("name", (string)node["name"]))),
                    new JProperty("created_time", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture)),
                    new JProperty("comments", new JObject(new JProperty("count", 0))),
                    new JProperty("likes", new JObject(new JProperty("count", 0)))));
                // The new post is written back to the shared file, so every later call sees it,
                // and so does every token that maps to the same node.
                File.WriteAllText(FilePath(), graph.ToString(Formatting.Indented));
                return new JObject(new JProperty("id", id));
            }
        }

        // "{id}" or "{id}?fields=a,b": the node's own fields, or the ones asked for.
        private static JObject NodeAnswer(string id, JObject node, Dictionary<string, string> args)
        {
            var result = new JObject(new JProperty("id", id));
            string fields;
            if (!args.TryGetValue("fields", out fields))
            {
                foreach (JProperty p in node.Properties())
                    if (!(p.Value is JArray) && p.Name != "id")
                        result[p.Name] = p.Value.DeepClone();
                return result;
            }
            foreach (string field in TopLevelSplit(fields))
            {
                string name = field.Split('.', '{', '(')[0];
                JToken value = node[name];
                if (name == "picture")
                    result["picture"] = new JObject(new JProperty("data", new JObject(new JProperty("url", (string)value))));
                else if (value is JArray)
                    result[name] = new JObject(new JProperty("data", value.DeepClone()));
                else if (value != null)
                    result[name] = value.DeepClone();
            }
            return result;
        }

        // One page of a feed/tagged list, newest first; paging.next only while items remain.
        private static JObject Page(string id, string edge, JArray items, Dictionary<string, string> args)
        {
            string s;
            int limit = args.TryGetValue("limit", out s) ? int.Parse(s, CultureInfo.InvariantCulture) : 25;
            int offset = args.TryGetValue("offset", out s) ? int.Parse(s, CultureInfo.InvariantCulture) : 0;
            List<JToken> all = (items ?? new JArray()).OrderByDescending(p => Time((string)p["created_time"])).ToList();
            var result = new JObject(new JProperty("data", new JArray(all.Skip(offset).Take(limit).Select(p => p.DeepClone()))));
            if (offset + limit < all.Count)
            {
                args["limit"] = limit.ToString(CultureInfo.InvariantCulture);
                args["offset"] = (offset + limit).ToString(CultureInfo.InvariantCulture);
                string q = string.Join("&", args.Select(a => a.Key + "=" + Uri.EscapeDataString(a.Value)));
                result["paging"] = new JObject(new JProperty("next", "https://graph.facebook.com/" + id + "/" + edge + "?" + q));
            }
            return result;
        }

        private static DateTimeOffset Time(string text)
        {
            DateTimeOffset t;
            if (text != null && text.Length > 5 && (text[text.Length - 5] == '+' || text[text.Length - 5] == '-'))
                text = text.Insert(text.Length - 2, ":");
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out t) ? t : DateTimeOffset.MinValue;
        }

        private string NodeOfToken(JObject graph)
        {
            JToken id = accessToken == null ? null : graph["tokens"]?[accessToken];
            if (id == null)
                throw new FacebookOAuthException("(#190) Invalid OAuth access token.");
            return (string)id;
        }

        private static JObject Node(JObject graph, string id)
        {
            var node = graph["nodes"]?[id] as JObject;
            if (node == null)
                throw new FacebookApiException("(#803) Some of the aliases you requested do not exist: " + id);
            return node;
        }

        private static string[] SplitPath(string path, string me, out string query)
        {
            path = path ?? "";
            int q = path.IndexOf('?');
            query = q < 0 ? "" : path.Substring(q + 1);
            string[] parts = (q < 0 ? path : path.Substring(0, q)).Trim('/').Split('/');
            if (parts[0] == "me")
                parts[0] = me;
            return parts;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var args = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                args[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return args;
        }

        // Splits "a,b.fields(c,d)" at the commas outside parentheses or braces.
        private static IEnumerable<string> TopLevelSplit(string fields)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= fields.Length; i++)
            {
                char c = i < fields.Length ? fields[i] : ',';
                if (c == '(' || c == '{') depth++;
                else if (c == ')' || c == '}') depth--;
                else if (c == ',' && depth == 0)
                {
                    if (i > start) yield return fields.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
        }

        private static string FilePath()
        {
            string path = ConfigurationManager.AppSettings[GraphFileSetting];
            if (string.IsNullOrEmpty(path))
                throw new FacebookApiException("The appSetting " + GraphFileSetting + " is not set.");
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        private static JObject Load()
        {
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(FilePath()))) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }
    }
}
