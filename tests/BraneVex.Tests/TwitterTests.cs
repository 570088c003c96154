/*
 * Checks the Twitter side of ServiceRest against a JSON data file that the tests rewrite. The file
 * holds the account's followers, timeline and mentions under the token's key. Each test fills the
 * timeline and mentions lists, then calls Write. It runs the import, refresh, cross-posting or
 * follower count, and checks the stored rows or the data file. Repeated runs and an emptied file
 * show that only new items are stored and that a token with no entry is a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraneVex.Tests
{
    public class TwitterTests
    {
        readonly ServiceRest service = Fixture.Service;
        readonly string id = Fixture.NewUser();
        readonly string token = "tw-" + Fixture.Unique();
        readonly List<object> timeline = new List<object>();
        readonly List<object> mentions = new List<object>();

        public TwitterTests()
        {
            // The secret after the semicolon matches the secret that Write stores under the same
            // token.
            service.InsertToken(id, token + ";secret", "Twitter", "http://example.com/tw.png");
        }

        static object Tweet(string text, DateTime time, int retweets, string author)
        {
            return new { text, createdDate = Fixture.Iso(time, "yyyy-MM-dd'T'HH:mm:ss'Z'"), retweetCount = retweets,
                user = new { screenName = author, profileImage = "http://example.com/" + author + ".png" } };
        }

        /// <summary>
        /// The file holds the lists themselves, so each call writes whatever has been added to them
        /// since the last call.
        /// </summary>
        void Write()
        {
            Fixture.WriteData("TwitterDataFile", new Dictionary<string, object>
            {
                { token, new { secret = "secret", screenName = "company", profileImage = "http://example.com/company.png",
                    followers = new[] { new { screenName = "a" }, new { screenName = "b" }, new { screenName = "c" } },
                    timeline, mentions } }
            });
        }

        [Fact]
        public void MyPostsTWStoresTheTimelineThenOnlyTheNewTweets()
        {
            for (int i = 1; i <= 3; i++)
                timeline.Add(Tweet("tweet " + i, new DateTime(2015, 3, 5, 14, 7, i), i, "company"));
            Write();
            Assert.True(service.MyPostsTW(id));
            Assert.Equal(3, Fixture.Count(id, "Post", "Twitter"));
            // The newest tweet comes first. Its 14:07:03Z stamp reads back as 16:07:03, and its 3
            // retweets fill the last field with likes and comments at 0.
            Assert.Equal("tweet 3+-+03/05/2015 16:07:03+-+Twitter+-++-+0+-+0+-+3", service.GetMyPosts(id, "", "0", "1")[0]);

            timeline.Add(Tweet("tweet 4", new DateTime(2015, 3, 6), 0, "company"));
            timeline.Add(Tweet("tweet 5", new DateTime(2015, 3, 7), 0, "company"));
            Write();
            Assert.True(service.MyPostsTW(id));
            Assert.Equal(5, Fixture.Count(id, "Post", "Twitter"));

            Assert.True(service.MyPostsTW(id));
            // A third run with no new tweets leaves the count at 5.
            Assert.Equal(5, Fixture.Count(id, "Post", "Twitter"));

            // A token that no longer answers is a failure, and nothing is imported again.
            Fixture.WriteData("TwitterDataFile", new Dictionary<string, object>());
            // With the token gone from the file the import returns false, and the stored rows are
            // left as they were.
            Assert.False(service.MyPostsTW(id));
            Assert.Equal(5, Fixture.Count(id, "Post", "Twitter"));
        }

        [Fact]
        public void UpdateMyPostTWRefreshesTheRetweetCounts()
        {
            DateTime now = DateTime.UtcNow;
            timeline.Add(Tweet("recent", now.AddMinutes(-5), 1, "company"));
            Write();
            service.MyPostsTW(id);
            timeline.Clear();
            timeline.Add(Tweet("recent", now.AddMinutes(-5), 9, "company"));
            Write();

            Assert.True(service.UpdateMyPostTW(id));
            // The retweet count goes from 1 to 9, showing that the refresh rewrote the stored row
            // and did not add another.
            Assert.EndsWith("+-+9", service.GetMyPosts(id, "", "0", "1")[0]);
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.UpdateMyPostTW(id)));
        }

        [Fact]
        public void MyTagsTWStoresTheMentionsThenOnlyTheNewOnes()
        {
            mentions.Add(Tweet("@company hi", new DateTime(2015, 3, 5), 0, "ann"));
            mentions.Add(Tweet("@company hello", new DateTime(2015, 3, 6), 0, "bob"));
            Write();
            Assert.True(service.MyTagsTW(id));
            // Mentions come newest first with author, picture, text, date and network. The
            // midnight Z stamp reads back as 02:00.
            Assert.Equal("bob+-+http://example.com/bob.png+-+@company hello+-+03/06/2015 02:00:00+-+Twitter+-+", service.GetMyTags(id, "", "0", "1")[0]);

            mentions.Add(Tweet("@company again", new DateTime(2015, 3, 7), 0, "ann"));
            mentions.Add(Tweet("@company once more", new DateTime(2015, 3, 8), 0, "cid"));
            Write();
            Assert.True(service.MyTagsTW(id));
            Assert.True(service.MyTagsTW(id));
            // Two runs over four mentions still leave 4 rows, not 6, so the second run stores
            // nothing again.
            Assert.Equal(4, Fixture.Count(id, "TagPost", "Twitter"));

            Fixture.WriteData("TwitterDataFile", new Dictionary<string, object>());
            Assert.False(service.MyTagsTW(id));
            Assert.Equal(4, Fixture.Count(id, "TagPost", "Twitter"));
        }

        [Fact]
        public void CrossPostingTWPublishesTheStatusButNotAnEmptyText()
        {
            Write();
            Assert.True(service.CrossPostingTW(id, "Hello from BraneVex"));
            // The status appears in this token's timeline in the data file.
            Assert.Contains(Fixture.ReadData("TwitterDataFile")[token]["timeline"], t => (string)t["text"] == "Hello from BraneVex");
            // An empty text is not posted, and the call returns false.
            Assert.False(service.CrossPostingTW(id, ""));
            // Each run posts a different text, so the four runs in SessionsLeftOpen are never
            // asked to send the same status twice.
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.CrossPostingTW(id, "Hello " + Fixture.Unique())));
        }

        [Fact]
        public void NLikerStoresTheTwitterFollowers()
        {
            Write();
            Assert.True(service.N_Liker(id, "Twitter"));
            // Write lists three followers, so the Liker row gets 3 in its Twitter column.
            Assert.Equal(3, Convert.ToInt32(Fixture.Query("SELECT Twitter FROM [Liker] WHERE Id = @p0", id).Rows[0]["Twitter"]));
        }
    }
}
