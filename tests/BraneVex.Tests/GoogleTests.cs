/*
 * Checks how ServiceRest imports and refreshes Google activities read from a JSON data file that
 * the tests write themselves. xUnit builds a new instance for each test, so the field initializers
 * give every test its own company, person key and activity list. Add rewrites the data file,
 * MyPostsGO and UpdateMyPostGo read it, and the results are checked through GetMyPosts and row
 * counts.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace BraneVex.Tests
{
    public class GoogleTests
    {
        readonly ServiceRest service = Fixture.Service;
        readonly string id = Fixture.NewUser();
        readonly string person = "108" + Fixture.Unique();
        readonly List<object> activities = new List<object>();

        public GoogleTests()
        {
            // The part after the semicolon matches the key under which Add writes the activities,
            // which links this company to that list.
            service.InsertToken(id, "anything;" + person, "Google", "http://example.com/go.png");
        }

        void Add(string title, DateTime time, int likes, int comments, int shares)
        {
            activities.Add(new
            {
                title, published = Fixture.Iso(time, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
                @object = new { replies = new { totalItems = comments }, plusoners = new { totalItems = likes }, resharers = new { totalItems = shares } }
            });
            // The whole file is rewritten with every activity added so far, so earlier activities
            // stay in it across calls.
            Fixture.WriteData("GooglePlusDataFile", new Dictionary<string, object> { { person, activities } });
        }

        [Fact]
        public void MyPostsGOStoresTheActivitiesThenOnlyTheNewOnes()
        {
            Fixture.WriteData("GooglePlusDataFile", new Dictionary<string, object> { { person, activities } });
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.MyPostsGO(id)));

            // More than 50 activities, up to the 100 that one request asks for.
            for (int i = 1; i <= 50; i++)
                Add("old " + i, new DateTime(2015, 3, 1).AddHours(i), 0, 0, 0);
            Add("first", new DateTime(2015, 4, 1, 9, 0, 0, 123), 1, 2, 3);
            Add("second", new DateTime(2015, 4, 2, 9, 0, 0, 456), 4, 5, 6);
            Assert.True(service.MyPostsGO(id));
            Assert.Equal(52, Fixture.Count(id, "Post", "Google"));
            // The newest activity comes first. Its 09:00Z stamp reads back as 11:00, and likes,
            // comments and shares (4, 5, 6) come last.
            Assert.Equal("second+-+04/02/2015 11:00:00+-+Google+-++-+4+-+5+-+6", service.GetMyPosts(id, "", "0", "1")[0]);

            Add("third", new DateTime(2015, 4, 3), 0, 0, 0);
            Assert.True(service.MyPostsGO(id));
            // Only "third" is new, so the count goes from 52 to 53 and nothing already stored is
            // inserted again.
            Assert.Equal(53, Fixture.Count(id, "Post", "Google"));
        }

        [Fact]
        public void UpdateMyPostGoRefreshesLikesCommentsAndShares()
        {
            DateTime now = DateTime.UtcNow.AddMinutes(-5);
            Add("recent", now, 1, 1, 1);
            service.MyPostsGO(id);
            activities.Clear();
            Add("recent", now, 7, 8, 9);

            Assert.True(service.UpdateMyPostGo(id));
            Assert.EndsWith("+-+7+-+8+-+9", service.GetMyPosts(id, "", "0", "1")[0]);
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.UpdateMyPostGo(id)));
        }
    }
}
