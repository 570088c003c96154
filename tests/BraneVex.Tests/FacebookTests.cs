using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraneVex.Tests
{
    public class FacebookTests
    {
        readonly ServiceRest service = Fixture.Service;
        readonly string id = Fixture.NewUser();
        readonly string token = "fb-" + Fixture.Unique();
        readonly string node = "1" + Fixture.Unique();
        readonly string friend = "2" + Fixture.Unique();
        readonly List<object> feed = new List<object>();
        readonly List<object> tagged = new List<object>();
        readonly DateTime now = DateTime.UtcNow;

        public FacebookTests()
        {
            service.InsertToken(id, token, "Facebook", "http://127.0.0.1:9/picture?access_token=");
        }

        object Post(string from, string message, DateTime time, int likes, int comments)
        {
            return new
            {
                id = from + "_" + Fixture.Unique(), message, picture = "http://example.com/" + message + ".jpg",
                from = new { id = from, name = from == node ? "Company" : "Friend" },
                created_time = Fixture.Iso(time, "yyyy-MM-dd'T'HH:mm:ss'+0000'"),
                comments = new { count = comments }, likes = new { count = likes }
            };
        }

        void Write()
        {
            Fixture.WriteData("FacebookGraphFile", new
            {
                tokens = new Dictionary<string, string> { { token, node } },
                nodes = new Dictionary<string, object>
                {
                    { node, new { name = "Company", likes = 42, picture = "http://example.com/me.jpg", feed, tagged,
                        accounts = new[] { new { id = "31", name = "Shop", access_token = "page-1", category = "Retail" },
                                           new { id = "32", name = "Game", access_token = "app-1", category = "Application" },
                                           new { id = "33", name = "Blog", access_token = "page-2", category = "Website" } } } },
                    { friend, new { name = "Friend", likes = 1, picture = "http://example.com/friend.jpg", feed = new object[0] } }
                }
            });
        }

        [Fact]
        public void MyPostsFBStoresTheOwnPostsThenOnlyTheNewOnes()
        {
            for (int i = 1; i <= 12; i++)
                feed.Add(Post(node, "post " + i, new DateTime(2015, 3, i, 9, 30, 0), i, 0));
            feed.Add(Post(friend, "not mine", new DateTime(2015, 3, 20), 0, 0));
            Write();
            Assert.True(service.MyPostsFB(id));
            Assert.Equal(12, Fixture.Count(id, "Post", "Facebook"));

            feed.Add(Post(node, "new 1", new DateTime(2015, 4, 1, 8, 0, 0), 3, 1));
            feed.Add(Post(node, "new 2", new DateTime(2015, 4, 2, 8, 0, 0), 4, 2));
            Write();
            Assert.True(service.MyPostsFB(id));
            Assert.Equal(14, Fixture.Count(id, "Post", "Facebook"));
            Assert.StartsWith("new 2+-+04/02/2015 10:00:00+-+Facebook+-+http://example.com/new 2.jpg+-+4+-+2+-+0", service.GetMyPosts(id, "", "0", "1")[0]);

            Assert.True(service.MyPostsFB(id));
            Assert.Equal(14, Fixture.Count(id, "Post", "Facebook"));
        }

        [Fact]
        public void UpdateMyPostsFBRefreshesLikesAndCommentsOfRecentPosts()
        {
            feed.Add(Post(node, "today", now.AddMinutes(-5), 1, 1));
            feed.Add(Post(node, "yesterday", now.AddDays(-1), 2, 2));
            Write();
            service.MyPostsFB(id);
            feed.Clear();
            feed.Add(Post(node, "today", now.AddMinutes(-5), 10, 11));
            feed.Add(Post(node, "yesterday", now.AddDays(-1), 20, 21));
            Write();

            Assert.True(service.UpdateMyPostsFB(id));
            string[] posts = service.GetMyPosts(id, "", "0", "2");
            Assert.EndsWith("+-+10+-+11+-+0", posts[0]);
            Assert.EndsWith("+-+20+-+21+-+0", posts[1]);
        }

        [Fact]
        public void MyTagsFBStoresTaggedPostsThenOnlyTheNewOnes()
        {
            for (int i = 1; i <= 5; i++)
                tagged.Add(Post(friend, "tag " + i, new DateTime(2015, 3, i, 12, 0, 0), 0, 0));
            Write();
            Assert.True(service.MyTagsFB(id));
            Assert.Equal(5, Fixture.Count(id, "TagPost", "Facebook"));
            Assert.Contains("+-+http://example.com/friend.jpg+-+tag 5+-+", service.GetMyTags(id, "", "0", "1")[0]);

            tagged.Add(Post(friend, "tag 6", new DateTime(2015, 3, 6, 12, 0, 0), 0, 0));
            Write();
            Assert.True(service.MyTagsFB(id));
            Assert.Equal(6, Fixture.Count(id, "TagPost", "Facebook"));
        }

        [Fact]
        public void CrossPostingFBPublishesOnTheFeedButNotAnEmptyMessage()
        {
            Write();
            Assert.True(service.CrossPostingFB(id, "Hello from BraneVex"));
            Assert.Contains(Fixture.ReadData("FacebookGraphFile")["nodes"][node]["feed"], p => (string)p["message"] == "Hello from BraneVex");
            Assert.False(service.CrossPostingFB(id, ""));
        }

        [Fact]
        public void GetPublicPageListsThePagesButNotTheApplications()
        {
            Write();
            Assert.Equal(new[] { "Shop;page-1", "Blog;page-2" }, service.GetPublicPage(id, "Facebook").Where(p => p != null));
        }

        [Fact]
        public void NLikerStoresTheFacebookLikes()
        {
            Write();
            Assert.True(service.N_Liker(id, "Facebook"));
            Assert.Equal(42, Convert.ToInt32(Fixture.Query("SELECT Facebook FROM [Liker] WHERE Id = @p0", id).Rows[0]["Facebook"]));
        }
    }
}
