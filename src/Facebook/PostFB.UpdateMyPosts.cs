/*
 * Refreshes the like and comment counts stored in the Post table for the user's own Facebook
 * posts. UpdateMyPostsFB reads the user's saved Facebook token and fetches the feed fifty entries
 * at a time. For each post the user wrote, it looks up a matching Post row by user id,
 * HTML-encoded message and creation time, then updates that row's N_Likes and N_Comments. Pages
 * are followed until a post falls outside the month window, a page has no next link, or an error
 * stops the scan. One connection is opened at the start, shared by every query and closed on both
 * the normal and the error path.
 */
using System;
using System.Linq;
using BraneVex.Service;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Web;
using Facebook;

namespace BraneVex.Facebook
{
    public partial class PostFB
    {
        /// <summary>
        /// Returns true in every case, even when the token read, the Graph calls or the database
        /// fail, since errors are only written to the console. Posts without a matching Post row
        /// are skipped, never inserted.
        /// </summary>
        public Boolean UpdateMyPostsFB(string id)
        {
            ServiceRest Rest = new ServiceRest();
            BraneVex.Service.Services DarToken = new BraneVex.Service.Services();

            try
            {
                // The connection stays open for the whole scan because each lookup and update
                // below runs on Rest.conn.
                Rest.OpenConnection();

                string[] Created;
                string Date;
                char[] Delimiter = new char[1];
                char[] Delimiter2 = new char[1];
                char[] Delimiter3 = new char[1];
                Delimiter[0] = 'T';
                Delimiter2[0] = '+';
                Delimiter3[0] = '-';
                // done ends the paging loop, and outOfRange prevents fetching another page once a
                // post outside the window is found.
                int done, outOfRange, N_comment, N_like, lastMonth, today, postDay, postMonth;

                outOfRange = 0;
                done = 0;

                // The token is read per user id and network, so every Graph call below acts as
                // that user.
                string token = DarToken.ReadToken(id, "Facebook");
                var fb = new FacebookClient(token);
                dynamic myInfo = fb.Get("me");

                // The user's own id, used to keep only posts they authored and to build later page
                // requests.
                string my_Id_userFB = myInfo.id;
                // The limit of 50 matches the fixed 50-step loop below.
                dynamic data = fb.Get("me/feed?fields=message,from,picture,comments,likes&limit=50");
                // Last month, December in January.
                lastMonth = System.DateTime.Now.AddMonths(-1).Month;
                today = System.DateTime.Now.Day;
                

                do
                {
                // Always steps through 50 slots; on a shorter page, reading past the end throws
                // and the per-item catch lets the loop run on.
                for (int i = 0; i < 50; i++)
                {
                    try
                    {
                        // Only posts with text written by the user are considered; entries from
                        // others or without a message are passed over.
                        if (data.data[i].message != null && data.data[i].from.id == my_Id_userFB)
                        {
                            Created = data.data[i].created_time.ToString().Split(Delimiter); //2015-04-30T15:44:18+0000 
                            Date = Created[0];
                            // The time is the part before the '+' offset, so Hour[0] is hh:mm:ss.
                            string[] Hour = Created[1].Split(Delimiter2);
                            string hora1 = Hour[0];
                            // The date part splits on '-' into year, month and day of month.
                            string[] YearMonthDay = Date.Split(Delimiter3);
                            postMonth = int.Parse(YearMonthDay[1]);
                            postDay = int.Parse(YearMonthDay[2]);
                            Debug.Print("1: " + postDay);
                            Debug.Print("2: " + today);
                            Debug.Print("3: " + postMonth);
                            Debug.Print("4: " + lastMonth);



                            // Keeps posts from this month up to today, or from last month on or
                            // after today's day. For example, on 10 May (lastMonth 4, today 10), a
                            // post from 30 April gives postMonth 4 and postDay 30, so it is kept. A
                            // post from 5 April gives postDay 5, so the scan stops.
                            if ((postDay <= today && postMonth == System.DateTime.Now.Month) || (postDay >= today && postMonth == lastMonth))
                            {
                                Debug.Print("OK");
                            }
                            else
                            {
                                // Setting i to 50 ends the for loop after this pass, and done with
                                // outOfRange end the outer loop without paging.
                                i = 50;
                                outOfRange = 1;
                                done = 1;
                            }


                            // Rebuilt as the date, a space and hh:mm:ss, the form compared with
                            // the Date column.
                            string Hour_Date = Date + " " + hora1;

                            string id2;



                            // The lookup compares against the HTML-encoded text, so the stored
                            // Message must hold the same encoding for a match.
                            string msg = HttpUtility.HtmlEncode(data.data[i].message.ToString());



                            DataSet ds_user1 = new DataSet();
                            string SQLQuery;

                            // A post is matched by user, message, timestamp and network rather
                            // than by its Facebook id; if several rows match, the first returned
                            // row is updated.
                            SQLQuery = "SELECT Id FROM [Post] WHERE (Id_user = @Id_user) and (Message = @Message) and (Date = @Date) and (SocialNetwork = 'Facebook')";
                            SqlCommand Cmd2 = new SqlCommand(SQLQuery, Rest.conn);
                            Cmd2.Parameters.AddWithValue("@Id_user", (object)id ?? DBNull.Value);
                            Cmd2.Parameters.AddWithValue("@Message", (object)msg ?? DBNull.Value);
                            Cmd2.Parameters.AddWithValue("@Date", Hour_Date);
                            SqlDataAdapter Da = new SqlDataAdapter(Cmd2);
                            Da.Fill(ds_user1);



                            try
                            {
                                // When no row matches, Rows[0] throws and the catch below skips
                                // the update for this post.
                                id2 = ds_user1.Tables[0].Rows[0]["Id"].ToString();
                                Debug.Print("Id_post: " + id2);
                                Da.Dispose();

                                // A missing comments object counts as zero comments.
                                N_comment = data.data[i].comments == null ? 0 : (int)data.data[i].comments.count;

                                try
                                {
                                    // If likes is absent, the resulting exception sets the count
                                    // to zero.
                                    N_like = (int)data.data[i].likes.count;
                                }
                                catch (Exception ex)
                                {
                                    // Handle the exception.                       
                                    Console.WriteLine(ex.Message);
                                    N_like = 0;
                                }


                                String sql = "UPDATE [Post] SET N_Likes=@N_Likes,N_Comments=@N_Comments WHERE (Id = @Id) ";
                                Debug.Print("Sql: " + sql);
                                SqlCommand cmd4 = new SqlCommand(sql, Rest.conn);
                                cmd4.Parameters.AddWithValue("@N_Likes", N_like);
                                cmd4.Parameters.AddWithValue("@N_Comments", N_comment);
                                cmd4.Parameters.AddWithValue("@Id", id2);
                                cmd4.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

                if (outOfRange == 0)
                {
                    try
                    {
                        Debug.Print("Paging");
                        // Only the query string of the next URL is kept and sent again against
                        // this user's feed. When there is no next link, the exception sets done
                        // and stops the loop.
                        string _next = data.paging.next.ToString();
                        // _paging[1] is everything after the '?' of the next URL.
                        string[] _paging = _next.Split('?');

                        data = fb.Get(my_Id_userFB + "/feed?" + _paging[1]);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        done = 1;
                        Debug.Print("Catch Paging");
                    }
                }

                } while (done == 0);


                // Closed here on success; the catch below closes it when anything outside the
                // inner handlers fails.
                Rest.CloseConnection();
            }
            catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Rest.CloseConnection();
                }
                return true;
            }
        }
    }                                                                                                                                      
