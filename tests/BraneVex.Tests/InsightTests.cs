/*
 * Checks the engagement figures that ServiceRest computes from rows the tests insert straight into
 * the Post, Liker and TagPost tables. The constructor gives the main company four posts on three
 * networks, with fixed counts. A second company with no posts checks the empty case. Each rate
 * test compares averages that follow from those counts, and the other tests add the rows they need
 * before reading lists of strings whose fields are split by "+-+".
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace BraneVex.Tests
{
    public class InsightTests
    {
        readonly ServiceRest service = Fixture.Service;
        readonly string id = Fixture.NewUser();
        readonly string empty = Fixture.NewUser();

        public InsightTests()
        {
            // Fixed counts (likes, comments, shares): Facebook 10/1/0 and 20/3/0, Google 30/8/6,
            // Twitter 100/100/4. The expected averages below are worked from these.
            DateTime day = new DateTime(2015, 4, 30, 10, 0, 0);
            Fixture.AddPost(id, "Facebook", "fb 1", day.AddDays(-3), 10, 1, 0);
            Fixture.AddPost(id, "Facebook", "fb 2", day.AddDays(-2), 20, 3, 0);
            Fixture.AddPost(id, "Google", "go 1", day.AddDays(-1), 30, 8, 6);
            Fixture.AddPost(id, "Twitter", "tw 1", day, 100, 100, 4);
        }

        [Fact]
        public void ApplauseRateIsTheAverageLikesPerPost()
        {
            // The overall figure of 20 is (10+20+30)/3, the Facebook and Google posts only. Adding
            // Twitter's 100 likes would give 40. Facebook alone is (10+20)/2 = 15.
            Assert.Equal(20f, service.ApplauseRate(id));
            Assert.Equal(15f, service.ApplauseRateFB(id));
            Assert.Equal(30f, service.ApplauseRateGO(id));
            // A company with no posts gets 0 rather than a division by zero.
            Assert.Equal(0f, service.ApplauseRate(empty));
            Assert.Equal(0f, service.ApplauseRateFB(empty));
            Assert.Equal(0f, service.ApplauseRateGO(empty));
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.ApplauseRate(id)));
        }

        [Fact]
        public void ConversationRateIsTheAverageCommentsPerPost()
        {
            // Overall (1+3+8)/3 = 4 leaves out Twitter in the same way, and Facebook is (1+3)/2 =
            // 2.
            Assert.Equal(4f, service.ConversationRate(id));
            Assert.Equal(2f, service.ConversationRateFB(id));
            Assert.Equal(8f, service.ConversationRateGO(id));
            Assert.Equal(0f, service.ConversationRate(empty));
            Assert.Equal(0f, service.ConversationRateFB(empty));
            Assert.Equal(0f, service.ConversationRateGO(empty));
        }

        [Fact]
        public void AmplificationRateIsTheAverageSharesPerPost()
        {
            // The overall figure here takes Twitter and Google instead, (4+6)/2 = 5, because
            // Facebook posts carry no shares.
            Assert.Equal(5f, service.AmplificationRate(id));
            Assert.Equal(4f, service.AmplificationRateTW(id));
            Assert.Equal(6f, service.AmplificationRateGO(id));
            Assert.Equal(0f, service.AmplificationRate(empty));
            Assert.Equal(0f, service.AmplificationRateTW(empty));
            Assert.Equal(0f, service.AmplificationRateGO(empty));
        }

        [Fact]
        public void InteractionRateListsEachPostWithItsSumNewestFirst()
        {
            string[] rows = service.InteractionRate(id);
            Assert.Equal(4, rows.Length);
            // Each row ends with likes+comments+shares, so 100+100+4 = 204. Rows run newest first,
            // so the oldest Facebook post (10+1+0 = 11) is last. Dates read back exactly as
            // AddPost wrote them.
            Assert.Equal("tw 1+-+04/30/2015 10:00:00+-+Twitter+-+100+-+100+-+4+-+204", rows[0]);
            Assert.Equal("fb 1+-+04/27/2015 10:00:00+-+Facebook+-+10+-+1+-+0+-+11", rows[3]);
            Assert.Empty(service.InteractionRate(empty));
        }

        [Fact]
        public void Engagement28ScalesTheLast28DaysTodayFirst()
        {
            // The Liker row gives the company a fan count of 10 on Facebook and 10 on Twitter,
            // which the daily values are scaled against.
            Fixture.Query("INSERT INTO [Liker](Id,Facebook,Twitter) VALUES(@p0,10,10)", id);
            DateTime today = DateTime.Now.Date;
            Fixture.AddPost(id, "Facebook", "today", today.AddHours(1), 4, 2, 0);
            Fixture.AddPost(id, "Twitter", "last week", today.AddDays(-7).AddHours(1), 2, 0, 0);

            string[] days = service.Engagement_28(id);
            Assert.Equal(28, days.Length);
            for (int i = 0; i < 28; i++)
            {
                string[] parts = days[i].Split(new[] { "+-+" }, StringSplitOptions.None);
                DateTime label = today.AddDays(-i);
                // Row i is today minus i days. Its label is day/month/year without leading zeros,
                // and values above 50 are "High".
                Assert.Equal(label.Day + "/" + label.Month + "/" + label.Year, parts[0]);
                float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
                Assert.InRange(value, 0, 100);
                Assert.Equal(value <= 50 ? "Low" : "High", parts[2]);
            }
            // Today's post with 6 interactions reads 100 and High. The post from seven days ago
            // with 2 interactions reads 20 and Low.
            Assert.Equal(new[] { "100", "High" }, days[0].Split(new[] { "+-+" }, StringSplitOptions.None).Skip(1));
            Assert.Equal(new[] { "20", "Low" }, days[7].Split(new[] { "+-+" }, StringSplitOptions.None).Skip(1));

            // No fans counted yet: every day is 0.
            Fixture.AddPost(empty, "Twitter", "today", today.AddHours(1), 1, 0, 0);
            // This company has a post today but no Liker row, so every day, today included, comes
            // out as 0 and Low.
            Assert.All(service.Engagement_28(empty), d => Assert.EndsWith("+-+0+-+Low", d));
        }

        [Fact]
        public void PassionGivesEachTagItsShareOfAllTags()
        {
            foreach (string tag in new[] { "ann", "ann", "ann", "bob" })
                Fixture.Query("INSERT INTO [TagPost](Id_user,Tag,Message,Date,SocialNetwork) VALUES(@p0,@p1,'m','2015-04-30 10:00:00','Twitter')", id, tag);
            Fixture.Query("INSERT INTO [TagPost](Id_user,Tag,Message,Date,SocialNetwork) VALUES(@p0,'ann','m','2015-04-30 10:00:00','Facebook')", id);

            // Five tags in all: "ann" on Twitter 3/5 = 60, "ann" on Facebook 1/5 = 20 and "bob" on
            // Twitter 1/5 = 20. Both sides are sorted because the order of the rows is not
            // checked.
            Assert.Equal(new[] { "ann+-+Twitter+-+60", "ann+-+Facebook+-+20", "bob+-+Twitter+-+20" }.OrderBy(s => s),
                         service.Passion(id).OrderBy(s => s));
            Assert.Empty(service.Passion(empty));
        }

        [Fact]
        public void UpdatePostsDBImportsFromEveryNetwork()
        {
            string user = Fixture.NewUser();
            string person = "108" + Fixture.Unique();
            // Each network gets its own token here, and the data files written below are keyed by
            // those tokens, or by the person after the semicolon for Google.
            service.InsertToken(user, "fb-" + user, "Facebook", "http://127.0.0.1:9/");
            service.InsertToken(user, "tw-" + user + ";secret", "Twitter", "http://example.com/tw.png");
            service.InsertToken(user, "x;" + person, "Google", "http://example.com/go.png");
            var post = new { message = "fb post", from = new { id = "77" + user }, created_time = "2015-04-30T15:44:18+0000", comments = new { count = 1 }, likes = new { count = 2 } };
            // The Facebook file maps the token to the node "77"+user, whose feed holds the one
            // post to import.
            Fixture.WriteData("FacebookGraphFile", new { tokens = new System.Collections.Generic.Dictionary<string, string> { { "fb-" + user, "77" + user } },
                nodes = new System.Collections.Generic.Dictionary<string, object> { { "77" + user, new { name = "Company", feed = new[] { post }, tagged = new object[0] } } } });
            Fixture.WriteData("TwitterDataFile", new System.Collections.Generic.Dictionary<string, object> { { "tw-" + user, new { secret = "secret", timeline = new[] { new { text = "tw post", createdDate = "2015-04-30T15:44:18Z", retweetCount = 1 } }, mentions = new object[0], followers = new object[0] } } });
            Fixture.WriteData("GooglePlusDataFile", new System.Collections.Generic.Dictionary<string, object> { { person, new[] { new { title = "go post", published = "2015-04-30T15:44:18.123Z", @object = new { replies = new { totalItems = 1 }, plusoners = new { totalItems = 1 }, resharers = new { totalItems = 1 } } } } } });

            Assert.True(service.UpdatePostsDB(user));
            // One post is expected from each network, showing that UpdatePostsDB runs all three
            // imports.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "Facebook", "Twitter", "Google" }.Select(n => Fixture.Count(user, "Post", n)));
            // The host makes a ServiceRest for each call.
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => new ServiceRest().UpdatePostsDB(user)));
        }
    }
}
