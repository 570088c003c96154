/*
 * Reads the stored Facebook token for a user, pages through the posts that user is tagged in, and
 * inserts each post that has a message into the TagPost table with the tagger's name and profile
 * picture. One connection is opened first, shared by every insert, and closed on both the success
 * and the failure path. Paging continues until a "next" link can't be read or fetched. It returns
 * true once paging ends and false if the token read, the first Graph calls or the connection
 * opening throws.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web.Configuration;
using BraneVex.Service;
using Facebook;
using Twitterizer;
using System.Security.Authentication;
using System.Web;

namespace BraneVex.Facebook
{
    public partial class PostFB
    {
        private bool MyTagsPrimeFB(string id)
        {
            ServiceRest conFB = new ServiceRest();
            Services leggiToken = new Services();

            try
            {
                conFB.OpenConnection();

                String token = leggiToken.ReadToken(id, "Facebook");
                var fbClientUser = new FacebookClient(token);
                // "me" resolves to the owner of the token; its id builds the tagged edge path used
                // for every page.
                dynamic fbUser = fbClientUser.Get("me");


                string userfb = fbUser.id;

                // limit=4 matches the fixed four-step loop below; on a shorter page the missing
                // indexes throw and are caught per item.
                dynamic myfeed = fbClientUser.Get(userfb + "/tagged?fields=message,created_time,from,picture&limit=4");

                int b = 0;
                char[] delimiterChars = { 'T' };
                char[] delimiter = { '+' };
                string postPicture = null;


                // b changes only when moving to the next page throws, which ends the loop.
                while (b == 0)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        try
                        {
                            if (myfeed.data[j].message != null)         //se il messaggio su facebook non è nullo allora scrivi su db
                            {
                                // A failure before the insert, such as a missing from field, skips
                                // only this post.
                                string fromId = myfeed.data[j].from.id.ToString();
                                // A tagger whose picture cannot be read still gets the post stored.
                                string fotoProfiloFrom = null;
                                try
                                {
                                    dynamic resultFB = fbClientUser.Get(fromId + "?fields=picture");
                                    fotoProfiloFrom = resultFB.picture.data.url.ToString();
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }

                                // created_time is split at 'T' and then at '+', so
                                // "yyyy-MM-ddTHH:mm:ss+0000" becomes the date part and "HH:mm:ss",
                                // stored as "yyyy-MM-dd HH:mm:ss".
                                string[] words = myfeed.data[j].created_time.ToString().Split(delimiterChars);

                                string dayOne = words[0];
                                string[] times = words[1].Split(delimiter);
                                string timeOne = times[0];


                                try
                                {
                                    // postPicture is shared across iterations, so it is reset on
                                    // every branch to keep an earlier post's picture off this one.
                                    if (myfeed.data[j].picture != null)
                                    {
                                        postPicture = myfeed.data[j].picture.ToString();
                                    }
                                    else
                                    {
                                        postPicture = null;
                                    }


                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                    postPicture = null;
                                }

                                string tagFrom = myfeed.data[j].from.name.ToString();
                                // The message is HTML-encoded before storage, so "<b>" is saved as
                                // "&lt;b&gt;".
                                string messageFb = System.Web.HttpUtility.HtmlEncode(myfeed.data[j].message.ToString());

                                string queryFb = "INSERT INTO [TagPost](Id_user,Tag,Message,Date,Picture,SocialNetwork,Img_Tag) values(@Id_user,@Tag,@Message,@Date,@Picture,@SocialNetwork,@Img_Tag)";

                                SqlCommand cmd = new SqlCommand(queryFb, conFB.conn);
                                // Null values are stored as empty strings.
                                cmd.Parameters.AddWithValue("@Id_user", id ?? "");
                                cmd.Parameters.AddWithValue("@Tag", tagFrom ?? "");
                                cmd.Parameters.AddWithValue("@Message", messageFb ?? "");
                                cmd.Parameters.AddWithValue("@Date", dayOne + " " + timeOne);
                                cmd.Parameters.AddWithValue("@Picture", postPicture ?? "");
                                cmd.Parameters.AddWithValue("@SocialNetwork", "Facebook");
                                cmd.Parameters.AddWithValue("@Img_Tag", fotoProfiloFrom ?? "");
                                cmd.ExecuteNonQuery();
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }

                    }
                    try
                    {
                        // Only the query string of the next URL is kept and replayed against the
                        // same tagged edge; a missing paging.next throws here.
                        String paging = myfeed.paging.next.ToString();
                        char[] delimiterCharss = { '?' };

                        String[] paginaggio = paging.Split(delimiterCharss);


                        myfeed = fbClientUser.Get(userfb + "/tagged?" + paginaggio[1]);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        b = 1;
                    }
                }

                conFB.CloseConnection();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Debug.Print("Errore FB prime");
                conFB.CloseConnection();

                return false;
            }
        }
    }
}
