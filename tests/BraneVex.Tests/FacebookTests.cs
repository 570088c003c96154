/*
 * Exercises ServiceRest's Facebook calls against a JSON file that Fixture.WriteData writes under
 * the setting "FacebookGraphFile", in the shape of the Graph API. xUnit builds a new instance for
 * each test, so every test gets its own user, token, company node and friend node. The constructor
 * connects that token before the test body runs. A test fills feed or tagged and calls Write to
 * put them into the file. It then checks what the service stored, through Fixture.Count,
 * GetMyPosts or GetMyTags, or what the service wrote back into the file.
 */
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
        /// <summary>
        /// Node ids get different leading digits so the company, the friend and the stranger in
        /// MyTagsFB never share an id.
        /// </summary>
        readonly string node = "1" + Fixture.Unique();
        readonly string friend = "2" + Fixture.Unique();
        readonly List<object> feed = new List<object>();
        readonly List<object> tagged = new List<object>();
        readonly DateTime now = DateTime.UtcNow;

        public FacebookTests()
        {
            service.InsertToken(id, token, "Facebook", "http://127.0.0.1:9/picture?access_token=");
        }

        /// <summary>
        /// Builds one post in the shape Write puts into the file. The author is named "Company"
        /// when it is the company node and "Friend" otherwise. created_time carries an explicit
        /// +0000 offset, so every time given here is UTC, and each call makes a fresh post id.
        /// </summary>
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

        /// <summary>
        /// Drops the comments object to check that a post lacking it is still stored, with a
        /// comment count of zero.
        /// </summary>
        static object WithoutComments(object post)
        {
            JObject json = JObject.FromObject(post);
            json.Remove("comments");
            return json;
        }

        /// <summary>
        /// The token maps to the company node, whose three accounts include one, Game, with
        /// category Application. Tests call Write again after each change to feed or tagged so the
        /// file matches the lists.
        /// </summary>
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
            feed.Add(WithoutComments(Post(node, "no comments", new DateTime(2015, 3, 13), 0, 0)));
            feed.Add(Post(friend, "not mine", new DateTime(2015, 3, 20), 0, 0));
            Write();
            Assert.True(service.MyPostsFB(id));
            // 13 counts the twelve posts plus the one without comments. The friend's post is left
            // out because its author is not the company node.
            Assert.Equal(13, Fixture.Count(id, "Post", "Facebook"));

            // Eleven new posts, one without a comments count, over two pages of ten.
            for (int i = 1; i <= 10; i++)
                feed.Add(Post(node, "new " + i, new DateTime(2015, 4, i, 8, 0, 0), i + 2, i));
            feed.Add(WithoutComments(Post(node, "new 11", new DateTime(2015, 4, 11, 8, 0, 0), 13, 0)));
            Write();
            // 24 = 13 + 11, so no post already stored is added twice.
            Assert.True(service.MyPostsFB(id));
            Assert.Equal(24, Fixture.Count(id, "Post", "Facebook"));
            // new 11, given at 08:00 UTC, is answered at 10:00 with likes 13 and comments 0. new
            // 10, at offset 1, has likes 12 (10 + 2) and comments 10.
            Assert.StartsWith("new 11+-+04/11/2015 10:00:00+-+Facebook+-+http://example.com/new 11.jpg+-+13+-+0+-+0", service.GetMyPosts(id, "", "0", "1")[0]);
            Assert.StartsWith("new 10+-+04/10/2015 10:00:00+-+Facebook+-+http://example.com/new 10.jpg+-+12+-+10+-+0", service.GetMyPosts(id, "", "1", "2")[0]);

            // A third run with no new posts adds nothing.
            Assert.True(service.MyPostsFB(id));
            Assert.Equal(24, Fixture.Count(id, "Post", "Facebook"));

            // A token that no longer answers is a failure, and nothing is imported again.
            Fixture.WriteData("FacebookGraphFile", new { tokens = new { }, nodes = new { } });
            Assert.False(service.MyPostsFB(id));
            Assert.Equal(24, Fixture.Count(id, "Post", "Facebook"));
        }

        [Fact]
        public void UpdateMyPostsFBRefreshesLikesAndCommentsOfRecentPosts()
        {
            feed.Add(Post(node, "today", now.AddMinutes(-5), 1, 1));
            feed.Add(Post(node, "yesterday", now.AddDays(-1), 2, 2));
            Write();
            service.MyPostsFB(id);
            feed.Clear();
            // The second feed has the same messages and times but higher counts. Its ids are new,
            // since Post makes a fresh id on each call.
            feed.Add(Post(node, "today", now.AddMinutes(-5), 10, 11));
            feed.Add(Post(node, "yesterday", now.AddDays(-1), 20, 21));
            Write();

            Assert.True(service.UpdateMyPostsFB(id));
            string[] posts = service.GetMyPosts(id, "", "0", "2");
            // The stored counts must now be the second feed's: 10 and 11 for the newer post, 20
            // and 21 for the older.
            Assert.EndsWith("+-+10+-+11+-+0", posts[0]);
            Assert.EndsWith("+-+20+-+21+-+0", posts[1]);
            // A further update must close each database session it opens.
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.UpdateMyPostsFB(id)));
        }

        [Fact]
        public void MyTagsFBStoresTaggedPostsThenOnlyTheNewOnes()
        {
            for (int i = 1; i <= 5; i++)
                tagged.Add(Post(friend, "tag " + i, new DateTime(2015, 3, i, 12, 0, 0), 0, 0));
            // The newest is from a profile whose picture can't be read: stored all the same.
            tagged.Add(Post("3" + Fixture.Unique(), "stranger", new DateTime(2015, 3, 5, 18, 0, 0), 0, 0));
            Write();
            Assert.True(service.MyTagsFB(id));
            // All six are stored, the stranger included.
            Assert.Equal(6, Fixture.Count(id, "TagPost", "Facebook"));
            // At offset 1 the stranger's post, newest at 18:00 on the 5th, is skipped. That leaves
            // tag 5, shown with the friend node's picture.
            Assert.Contains("+-+http://example.com/friend.jpg+-+tag 5+-+", service.GetMyTags(id, "", "1", "2")[0]);

            tagged.Add(Post(friend, "tag 6", new DateTime(2015, 3, 6, 12, 0, 0), 0, 0));
            Write();
            Assert.True(service.MyTagsFB(id));
            // Only the newer tag 6 is added on the second run.
            Assert.Equal(7, Fixture.Count(id, "TagPost", "Facebook"));
        }

        [Fact]
        public void CrossPostingFBPublishesOnTheFeedButNotAnEmptyMessage()
        {
            Write();
            // The message is appended to the company node's feed in the file. An empty message
            // answers false.
            Assert.True(service.CrossPostingFB(id, "Hello from BraneVex"));
            Assert.Contains(Fixture.ReadData("FacebookGraphFile")["nodes"][node]["feed"], p => (string)p["message"] == "Hello from BraneVex");
            Assert.False(service.CrossPostingFB(id, ""));
            // Each crossposting call must close every database session it opens.
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.CrossPostingFB(id, "Hello " + Fixture.Unique())));
        }

        [Fact]
        public void GetPublicPageListsThePagesButNotTheApplications()
        {
            Write();
            // Pages come back as name and access token joined by ';', in the file's order, without
            // the Application account.
            Assert.Equal(new[] { "Shop;page-1", "Blog;page-2" }, service.GetPublicPage(id, "Facebook").Where(p => p != null));
        }

        [Fact]
        public void NLikerStoresTheFacebookLikes()
        {
            Write();
            Assert.True(service.N_Liker(id, "Facebook"));
            // The Facebook column of the user's Liker row holds the node's likes, 42.
            Assert.Equal(42, Convert.ToInt32(Fixture.Query("SELECT Facebook FROM [Liker] WHERE Id = @p0", id).Rows[0]["Facebook"]));

            // A token that no longer answers leaves the count as it was.
            Fixture.WriteData("FacebookGraphFile", new { tokens = new { }, nodes = new { } });
            Assert.False(service.N_Liker(id, "Facebook"));
            Assert.Equal(42, Convert.ToInt32(Fixture.Query("SELECT Facebook FROM [Liker] WHERE Id = @p0", id).Rows[0]["Facebook"]));
        }
    }
}
