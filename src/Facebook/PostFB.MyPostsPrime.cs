/*
 * Copies the user's own recent Facebook posts into the Post table under the given id. A token
 * stored for that id and "Facebook" builds a FacebookClient, and the profile call gives the
 * Facebook user id used to keep only posts the user wrote. The feed is read in pages of up to 50
 * entries, following each page's next link up to four times, so at most five pages are scanned.
 * Each kept post becomes one parameterized INSERT on the connection that ServiceRest opens at the
 * start and closes before either return.
 */
using System;
using System.Linq;
using BraneVex.Service;
using Facebook;
using System.Web;
using System.Diagnostics;
using System.Data.SqlClient;
using BraneVex.Twitter;
using Twitterizer;
using Twitterizer.Core;

namespace BraneVex.Facebook
{
    public partial class PostFB
    {
        //prende i post recenti dal profilo dell'utente
        #region MyPostsPrimeFB
        private Boolean MyPostsPrimeFB(String id)
        {
            ServiceRest sr = new ServiceRest();
            Services ser = new Services();

            try
            {
                // The connection is opened before the token is read, so the catch at the end
                // closes it even when the token lookup or the first Graph calls fail.
                sr.OpenConnection();
                //leggo il token per la sessione in corso
                String token = ser.ReadToken(id, "Facebook");
                //instanzio un nuovo fbclient con il nuovo token
                var client = new FacebookClient(token);
                //recupero il profilo utente
                dynamic postsFb_dati = client.Get("me");
                //prendo l'id dell'utente
                String meFB = postsFb_dati.id;

                // The limit of 50 matches the fixed bound of the inner loop, which indexes each
                // page by position.
                dynamic data = client.Get("me/feed?fields=message,from,picture,comments,likes&limit=50");

                var sep1 = new char[] { 'T' };
                var sep2 = new char[] { '+' };

                // stop ends the paging loop; i counts the extra pages fetched after the first one.
                int stop = 0;
                int i = 0;
                String picture = null;

                while (stop == 0)
                {
                    // A page with fewer than 50 entries makes data.data[j] throw for the missing
                    // indexes; the per-entry catch logs it and the loop goes on to the next index.
                    for (int j = 0; j < 50; j++)
                    {
                        try
                        {
                            //solo i post con un messaggio scritti dall'utente
                            if (data.data[j].message != null && data.data[j].from.id == meFB)
                            {
                                // created_time is cut at 'T' into date and time, then the time is
                                // cut at '+' to drop the offset, e.g. "2013-05-10T14:22:05+0000"
                                // gives "2013-05-10" and "14:22:05", stored as "2013-05-10
                                // 14:22:05".
                                String[] values = data.data[j].created_time.ToString().Split(sep1);
                                String value = values[0];

                                String[] valueUser = values[1].Split(sep2);
                                String valueUserEnd = valueUser[0];

                                // A post without a comments count, like one without a likes count
                                // below, is stored with a count of zero.
                                int countComments = data.data[j].comments == null ? 0 : (int)data.data[j].comments.count;

                                // Reading likes.count throws when the post has no likes object;
                                // the catch leaves the count at 0.
                                int countLikes = 0;
                                try
                                {
                                    countLikes = (int)data.data[j].likes.count;
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                }

                                // picture is declared outside the loop, so both branches and the
                                // catch reset it to stop one post's picture carrying over to the
                                // next.
                                try
                                {
                                    if (data.data[j].picture != null)
                                    {
                                        picture = data.data[j].picture.ToString();
                                    }
                                    else
                                    {
                                        picture = null;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                    picture = null;
                                }

                                // The message is HTML-encoded before storage, so markup in a post
                                // is saved as escaped text.
                                String message = HttpUtility.HtmlEncode(data.data[j].message.ToString());

                                //dichiarazione della query per l'inserimento
                                String str = @"INSERT INTO [Post](Id_user,Message,Date,Picture,SocialNetwork,N_Likes,N_Comments,N_Shares) values(@Id_user,@Message,@Date,@Picture,@SocialNetwork,@N_Likes,@N_Comments,@N_Shares)";
                                Debug.Print(str);
                                SqlCommand mysql_command = new SqlCommand(str, sr.conn);
                                mysql_command.Parameters.AddWithValue("@Id_user", id ?? String.Empty);
                                mysql_command.Parameters.AddWithValue("@Message", message ?? String.Empty);
                                mysql_command.Parameters.AddWithValue("@Date", value + " " + valueUserEnd);
                                // A post with no picture is stored as an empty string, not as
                                // NULL.
                                mysql_command.Parameters.AddWithValue("@Picture", picture ?? String.Empty);
                                mysql_command.Parameters.AddWithValue("@SocialNetwork", "Facebook");
                                mysql_command.Parameters.AddWithValue("@N_Likes", countLikes);
                                mysql_command.Parameters.AddWithValue("@N_Comments", countComments);
                                // Shares are not read from the feed, so every row gets 0.
                                mysql_command.Parameters.AddWithValue("@N_Shares", 0);
                                mysql_command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                    }

                    // Allows four further requests after the first page, so at most 250 entries
                    // are examined.
                    if (i < 4)
                    {
                        try
                        {
                            // When the response has no next link this throws, and the catch ends
                            // paging.
                            String paging = data.paging.next.ToString();

                            var sep3 = new char[] { '?' };

                            String[] valuePaging = paging.Split(sep3);

                            // Only the query string after '?' in the next URL is reused, requested
                            // against the user's own feed path with the same client.
                            data = client.Get(meFB + "/feed?" + valuePaging[1]);
                            i++;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            stop = 1;
                        }
                    }
                    else
                    {
                        stop = 1;
                    }



                }

                sr.CloseConnection();

                // True is returned even if single posts failed to insert, since those errors are
                // only logged inside the loop.
                return true;
            }
            catch (Exception e)
            {
                // Any failure outside the per-entry and paging catches lands here, closes the
                // connection and reports false.
                Console.WriteLine(e.Message);
                Debug.Print("Errore FB prime");
                sr.CloseConnection();
                return false;
            }
        }
        #endregion
    }
}
