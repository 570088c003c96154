/*
 * Exercises ServiceRest's account calls against the shared test database: registration and login,
 * logo changes, connecting and disconnecting networks, and reading back posts and tags. Each test
 * makes its own user through Fixture, with a unique e-mail address or id, so no test depends on
 * another's rows. Results are checked through the service's own read calls (GetDataUser,
 * GetServiceOn, GetAvatarUser, GetMyPosts, GetMyTags). Tables are touched directly only where
 * Fixture.Query seeds tag rows.
 */
using System;
using System.Linq;
using Xunit;

namespace BraneVex.Tests
{
    public class AccountTests
    {
        readonly ServiceRest service = Fixture.Service;

        [Fact]
        public void RegisterCompanyRefusesAnEmailAlreadyRegistered()
        {
            string email = Fixture.Unique() + "@example.com";
            Assert.True(service.RegisterCompany(email, "pw", "", "Acme", "Tools"));
            // A second registration with the same e-mail fails, even with a different password and
            // company.
            Assert.False(service.RegisterCompany(email, "other", "", "Acme 2", "Copy"));
        }

        [Fact]
        public void LoginCompanyAnswersTheIdOnlyForTheRightPassword()
        {
            string email = Fixture.Unique() + "@example.com";
            service.RegisterCompany(email, "pw", "", "Acme", "Tools");
            // LoginCompany answers the user id as a string, which GetDataUser accepts and whose
            // first element is the e-mail. A wrong password answers "0" instead of an id.
            string id = service.LoginCompany(email, "pw");
            Assert.Equal(email, service.GetDataUser(id)[0]);
            Assert.Equal("0", service.LoginCompany(email, "wrong"));
        }

        [Fact]
        public void UpdateLogoChangesTheLogoThatGetDataUserAnswers()
        {
            string id = Fixture.NewUser();
            Assert.True(service.UpdateLogo(id, "http://example.com/new.png"));
            string[] data = service.GetDataUser(id);
            // GetDataUser answers the e-mail, then company name, description and logo. The first
            // two after the e-mail are the values this test expects Fixture.NewUser to register,
            // so only the logo changes.
            Assert.Equal(new[] { "Company", "About us", "http://example.com/new.png" }, data.Skip(1));
            // An id with no user makes UpdateLogo answer false.
            Assert.False(service.UpdateLogo("999999", "http://example.com/x.png"));
        }

        [Fact]
        public void InsertTokenConnectsThenUpdatesAndDeleteTokenDisconnects()
        {
            string id = Fixture.NewUser();
            // The Twitter credential is passed as token and secret joined by ';'. GetAvatarUser
            // answers three slots, and the Twitter avatar goes in the second. Connecting Twitter
            // also changes the logo that GetDataUser answers.
            Assert.True(service.InsertToken(id, "tw-a;secret-a", "Twitter", "http://example.com/tw1.png"));
            Assert.Equal(new[] { "Twitter" }, service.GetServiceOn(id));
            Assert.Equal(new[] { "", "http://example.com/tw1.png", "" }, service.GetAvatarUser(id));
            Assert.Equal("http://example.com/tw1.png", service.GetDataUser(id)[3]);

            // Connecting Twitter again replaces the first token rather than adding one:
            // GetServiceOn still lists it once, with the new avatar. InsertTokenPage connects
            // Facebook without an avatar, so the first slot stays empty. The list is expected as
            // Facebook, Twitter, Google, whatever order the networks were connected in.
            Assert.True(service.InsertToken(id, "tw-b;secret-b", "Twitter", "http://example.com/tw2.png"));
            Assert.True(service.InsertToken(id, "x;1080", "Google", "http://example.com/go.png"));
            Assert.True(service.InsertTokenPage(id, "page-token", "Facebook"));
            Assert.Equal(new[] { "Facebook", "Twitter", "Google" }, service.GetServiceOn(id));
            Assert.Equal(new[] { "", "http://example.com/tw2.png", "http://example.com/go.png" }, service.GetAvatarUser(id));

            // Disconnecting Twitter empties only its avatar slot and leaves the other networks
            // connected.
            Assert.True(service.DeleteToken(id, "Twitter"));
            Assert.Equal(new[] { "Facebook", "Google" }, service.GetServiceOn(id));
            Assert.Equal("", service.GetAvatarUser(id)[1]);
        }

        [Fact]
        public void GetMyPostsAndGetMyTagsPageNewestFirstAndDeletePostRemovesANetwork()
        {
            string id = Fixture.NewUser();
            DateTime day = new DateTime(2015, 4, 30, 10, 0, 0);
            // Three posts a day apart on two networks, plus two tags, give known newest-first
            // orders. The three counts passed to AddPost come back in the same order at the end of
            // each post string.
            Fixture.AddPost(id, "Facebook", "oldest", day.AddDays(-2), 1, 2, 3);
            Fixture.AddPost(id, "Twitter", "middle", day.AddDays(-1), 0, 0, 4);
            Fixture.AddPost(id, "Facebook", "newest &amp; best", day, 5, 6, 0);
            Fixture.Query("INSERT INTO [TagPost](Id_user,Tag,Message,Date,Picture,SocialNetwork,Img_Tag) VALUES(@p0,'ann','hi ann','2015-04-29 08:00:00','','Twitter','a.png')", id);
            Fixture.Query("INSERT INTO [TagPost](Id_user,Tag,Message,Date,Picture,SocialNetwork,Img_Tag) VALUES(@p0,'bob','hi bob','2015-04-30 08:00:00','','Facebook','b.png')", id);

            // GetMyPosts takes a filter text, an offset and a count. It answers strings whose
            // fields are joined by "+-+", and entries past the rows found are null. The first post
            // shows "&amp;" decoded to "&". Its time is two hours later than the 10:00 given to
            // AddPost, just as the tag stored at 08:00 is answered at 10:00.
            string[] posts = service.GetMyPosts(id, "", "0", "2");
            Assert.Equal("newest & best+-+04/30/2015 12:00:00+-+Facebook+-++-+5+-+6+-+0", posts[0]);
            Assert.StartsWith("middle+-+", posts[1]);
            Assert.Null(posts[2]);
            Assert.StartsWith("oldest+-+", service.GetMyPosts(id, "", "2", "10")[0]);
            // The second argument is a condition appended to the query, here keeping only Twitter
            // posts.
            Assert.Equal(new[] { "middle" }, service.GetMyPosts(id, "AND SocialNetwork = 'Twitter'", "0", "10").Where(p => p != null).Select(p => p.Split('+')[0]));

            Assert.Equal("bob+-+b.png+-+hi bob+-+04/30/2015 10:00:00+-+Facebook+-+", service.GetMyTags(id, "", "0", "10")[0]);
            // Offset 1 skips bob, the newer tag, leaving ann.
            Assert.StartsWith("ann+-+", service.GetMyTags(id, "", "1", "10")[0]);

            // DeletePost removes both the posts and the tags of the named network, so two Facebook
            // posts and bob's Facebook tag remain.
            Assert.True(service.DeletePost(id, "Twitter"));
            Assert.Equal(2, service.GetMyPosts(id, "", "0", "10").Count(p => p != null));
            Assert.Equal(new[] { "bob" }, service.GetMyTags(id, "", "0", "10").Where(p => p != null).Select(p => p.Split('+')[0]));
            // Calling it again when nothing is left must still close every database session it
            // opens.
            Assert.Equal(0, Fixture.SessionsLeftOpen(() => service.DeletePost(id, "Twitter")));
        }
    }
}
