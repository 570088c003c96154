// Stand-in for the Twitterizer library and Twitter's API. Only the members BraneVex calls exist;
// every call answers from the local JSON file named by the appSetting "TwitterDataFile" (see TwitterData.cs).
using System;
using System.Collections.Generic;
using Twitterizer.Core;

namespace Twitterizer.Core
{
    /// <summary>Base of the objects Twitter returns (statuses and users).</summary>
    public abstract class TwitterObject { }
}

namespace Twitterizer
{
    public class OAuthTokens
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string AccessToken { get; set; }
        public string AccessTokenSecret { get; set; }
    }

    public enum RequestResult { Success, BadRequest, Unauthorized, Unknown }

    public class TwitterResponse<T> where T : class
    {
        public RequestResult Result { get; set; }
        public T ResponseObject { get; set; }

        internal static TwitterResponse<T> Fail(RequestResult result)
        {
            return new TwitterResponse<T> { Result = result };
        }

        internal static TwitterResponse<T> Ok(T value)
        {
            return new TwitterResponse<T> { Result = RequestResult.Success, ResponseObject = value };
        }
    }

    public class TwitterUser : TwitterObject
    {
        public string ScreenName { get; set; }
        public string ProfileImageLocation { get; set; }
    }

    public class TwitterUserCollection : List<TwitterUser> { }

    public class TwitterStatusCollection : List<TwitterStatus> { }

    public class TwitterStatus : TwitterObject
    {
        public string Text { get; set; }
        /// <summary>UTC (DateTimeKind.Utc), exactly as written in the data file.</summary>
        public DateTime CreatedDate { get; set; }
        public int RetweetCount { get; set; }
        public TwitterUser User { get; set; }

        /// <summary>Posts a status. Refused (BadRequest) when the text is empty, longer than
        /// 140 characters, or the same as the account's latest status.</summary>
        public static TwitterResponse<TwitterStatus> Update(OAuthTokens tokens, string text)
        {
            return TwitterData.Update(tokens, text);
        }
    }

    public static class TwitterTimeline
    {
        /// <summary>The account's own statuses: newest 20, newest first.</summary>
        public static TwitterResponse<TwitterStatusCollection> UserTimeline(OAuthTokens tokens)
        {
            return TwitterData.Statuses(tokens, "timeline");
        }

        /// <summary>Statuses of other users that mention the account: newest 20, newest first.</summary>
        public static TwitterResponse<TwitterStatusCollection> Mentions(OAuthTokens tokens)
        {
            return TwitterData.Statuses(tokens, "mentions");
        }
    }

    public static class TwitterFriendship
    {
        public static TwitterResponse<TwitterUserCollection> Followers(OAuthTokens tokens)
        {
            return TwitterData.Followers(tokens);
        }
    }
}
