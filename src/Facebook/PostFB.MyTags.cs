/*
 * Imports a user's Facebook tagged posts into the TagPost table, stopping at the newest post
 * already stored there. MyTagsFB reads the user's latest stored Facebook row. It then pages
 * through the Graph API tagged feed four posts at a time, collecting each post newer than that row
 * into parallel arrays that share one counter, and inserts them once paging stops. When the user
 * has no stored row, the import is handed to MyTagsPrimeFB instead. One connection opened at the
 * start serves the select and every insert and is closed before returning.
 */
using System;
using System.Linq;

using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Web;
using System.Web.Script.Serialization;
using BraneVex.Service;
using Facebook;

using System.Runtime.Serialization.Json;

namespace BraneVex.Facebook
{
    public partial class PostFB
    {
        /// <summary>
        /// Returns true when the incremental import finishes, even with zero new posts, and the
        /// result of MyTagsPrimeFB when no stored message was read. It returns false when a failure
        /// follows reading a stored row, or when opening or closing the connection throws.
        /// </summary>
        public bool MyTagsFB(string id)
        {
            ServiceRest con = new ServiceRest();
            BraneVex.Service.Services ser = new BraneVex.Service.Services();
            try
            {
                con.OpenConnection();
                string message = null;
                // Stays true unless the inner catch replaces it.
                bool imported = true;

                try 
                {
                    DataSet dataset = new DataSet();

                    // Sorting by Date descending puts the newest stored post in Rows[0], which
                    // becomes the point where paging stops.
                    string sqlSelect = string.Format("SELECT Id_user,Tag,Message,Date FROM [TagPost] WHERE (Id_user = @Id_user) and (SocialNetwork = 'Facebook') ORDER BY Date DESC");

                    SqlCommand SQLCmd = new SqlCommand(sqlSelect, con.conn);
                    SQLCmd.Parameters.AddWithValue("@Id_user", id ?? "");
                    SqlDataAdapter adapter = new SqlDataAdapter(SQLCmd);
                    adapter.Fill(dataset);

                    // With no stored row for this user, Rows[0] throws and the catch below runs
                    // the first-time import instead. A later failure (token, Graph call, insert)
                    // is reported, so stored posts are not inserted twice.
                    message = dataset.Tables[0].Rows[0]["Message"].ToString();
                    string date = dataset.Tables[0].Rows[0]["Date"].ToString();
                    adapter.Dispose();

                    string token =  ser.ReadToken(id,"Facebook");

                    var fb = new FacebookClient(token);
                    dynamic Me = fb.Get("me");
                    string my_id = Me.id; // this would store your id as a string
                    // limit=4 matches the inner loop, which reads only indexes 0 to 3 of each
                    // page.
                    dynamic allTaggedPost = fb.Get(my_id + "/tagged?fields=message,created_time,from,picture&limit=4");

                    // Parallel arrays: entry k of each describes the same new post, and
                    // my_contatore is the number of entries filled so far.
                    string[] nomi = new string[100];
                    string[] imgTag = new string[100];
                    string[] postMessage = new string[100];
                    string[] postDate = new string[100];
                    string[] picture = new string[100];
                    int my_contatore = 0;

                    char[] Tsplitter = { 'T' };
                    char[] chars = { '+' };

                    // finito ends the paging loop; ripetizioni records that the stored post was
                    // found, so no further page is requested.
                    int finito = 0;
                    int ripetizioni = 0;
                    for (; finito == 0;)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // A page with fewer than four items throws on the missing index; this
                            // catch logs it and the loop moves to the next index, so short pages
                            // do not abort the import.
                            try
                            {
                                // Posts without a message are skipped entirely: they are neither
                                // stored nor able to act as the stop point.
                                if (allTaggedPost.data[i].message != null)
                                {
                                    string Message = allTaggedPost.data[i].message.ToString();
                                    string fromID = allTaggedPost.data[i].from.id.ToString();

                                    // This is one extra Graph call per post, to get the tagger's
                                    // profile picture URL. When it fails the post is kept without
                                    // the picture, so it can still be stored or be the stop point.
                                    string URLtoPic = null;
                                    try
                                    {
                                        dynamic tagger = fb.Get(fromID + "?fields=picture");
                                        URLtoPic = tagger.picture.data.url.ToString();
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e.Message);
                                    }

                                    // created_time has the form yyyy-MM-ddTHH:mm:ss+zzzz.
                                    // Splitting on 'T' gives the date part and the time with its
                                    // offset, and splitting that on '+' drops the offset, so the
                                    // parts join as 'yyyy-MM-dd HH:mm:ss'.
                                    string[] words = allTaggedPost.data[i].created_time.ToString().Split(Tsplitter);
                                    string stringaDate = words[0];
                                    string[] r = words[1].Split(chars);
                                    string stringaHour = r[0];
                                    // DateTime.ToString formats with the current culture, so the
                                    // comparison below matches only when the stored Date renders
                                    // as the same text.
                                    string stringDateTime = Convert.ToDateTime(stringaDate + " " + stringaHour).ToString();

                                    // The message is HTML-encoded before comparing because inserts
                                    // store it encoded. Both message and timestamp must match for
                                    // the post to count as the newest stored one.
                                    if ((HttpUtility.HtmlEncode(allTaggedPost.data[i].message.ToString()) == message) && (stringDateTime == date))
                                    {
                                        // Setting i past 3 leaves the inner loop and skips the
                                        // rest of this page, since everything after the match is
                                        // already stored.
                                        i = 11;
                                        finito = 1;
                                        ripetizioni = 1;
                                    }
                                    else
                                    {
                                        nomi[my_contatore] = allTaggedPost.data[i].from.name.ToString();
                                        imgTag[my_contatore] = URLtoPic;
                                        postMessage[my_contatore] = allTaggedPost.data[i].message.ToString();
                                        // The stored Date keeps the raw date and time text, not
                                        // the culture-formatted value used for the comparison.
                                        postDate[my_contatore] = stringaDate + " " + stringaHour;
                                        try
                                        {
                                            if (allTaggedPost.data[i].picture != null)
                                            {
                                                picture[my_contatore] = allTaggedPost.data[i].picture.ToString();
                                            }
                                            else
                                            {
                                                picture[my_contatore] = null;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e.Message);
                                            picture[my_contatore] = null;
                                        }

                                        my_contatore = my_contatore + 1;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                            }
                        }

                        // Another page is fetched only while the stop post has not been found.
                        if (ripetizioni != 1)
                        {
                            try
                            {
                                Debug.Print("Paging");
                                // The query string after '?' in the next link carries the paging
                                // cursor and is reused on the same tagged path. When there is no
                                // next link, this throws and the catch ends the loop, which is how
                                // the last page stops paging.
                                string str1 = allTaggedPost.paging.next.ToString();
                                char[] questionSplitter = { '?' };
                                string[] split2 = str1.Split(questionSplitter);
                                allTaggedPost = fb.Get(my_id + "/tagged?" + split2[1]);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                                finito = 1;
                                Debug.Print("Catch Paging");
                            }
                        }

                    }
                    // Inserts run only after paging completes, so a failure while fetching inserts
                    // nothing. Rows go in newest first, in the order the feed returned them.
                    for (int i = 0; i < my_contatore; i++)
                    {
                        string sqlInsert2 = @"INSERT INTO [TagPost](Id_user,Tag,Message,Date,Picture,SocialNetwork,Img_Tag) values(@Id_user,@Tag,@Message,@Date,@Picture,@SocialNetwork,@Img_Tag)";

                        SqlCommand SQLCmd2 = new SqlCommand(sqlInsert2, con.conn);
                        SQLCmd2.Parameters.AddWithValue("@Id_user", id ?? "");
                        SQLCmd2.Parameters.AddWithValue("@Tag", nomi[i] ?? "");
                        // Stored encoded, which is the form the HtmlEncode comparison above
                        // expects on the next run.
                        SQLCmd2.Parameters.AddWithValue("@Message", HttpUtility.HtmlEncode(postMessage[i]) ?? "");
                        SQLCmd2.Parameters.AddWithValue("@Date", postDate[i] ?? "");
                        SQLCmd2.Parameters.AddWithValue("@Picture", picture[i] ?? "");
                        SQLCmd2.Parameters.AddWithValue("@SocialNetwork", "Facebook");
                        SQLCmd2.Parameters.AddWithValue("@Img_Tag", imgTag[i] ?? "");
                        SQLCmd2.ExecuteNonQuery();
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                    Debug.Print("Chiamo FB prime");
                    // The && short-circuits, so MyTagsPrimeFB runs only when no stored message was
                    // read, such as when the user has no rows. After a stored row was read, the
                    // result is false and no first-time import is attempted.
                    imported = message == null && MyTagsPrimeFB(id);
                }
                con.CloseConnection();
                return imported;
            }
            catch (Exception e)
            {
                // Reached when opening or closing the connection throws, or when MyTagsPrimeFB
                // does.
                Console.WriteLine(e.Message);
                Debug.Print("Errore in FB");
                con.CloseConnection();
                return false;
            }
        }
    }
}
