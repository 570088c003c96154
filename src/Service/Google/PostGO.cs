/*
 * Keeps the [Post] table in step with a user's public Google+ activity feed. Each public method
 * looks up the user's Google account id through GetIdGo and downloads up to 100 activities as JSON
 * from the Google+ API. It then renames the "object" key so JavaScriptSerializer fills the oggetto
 * member, and works on the [Post] rows whose SocialNetwork is 'Google'. MyPostsGO adds feed items
 * newer than the newest stored post, and falls back to MyPostGoPrime, which stores the whole feed,
 * when the user has no stored Google post. UpdateMyPostGo then rewrites the reply, +1 and reshare
 * counts of stored posts published in roughly the last month. Each method opens its own
 * ServiceRest connection, closes it on the exit paths it reaches, and returns false when an
 * exception reaches its outer handler.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data;
using BraneVex.Service;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;

namespace BraneVex.Service.Google
{
    public class PostGO
    {
        //Prelevo i post da google le cui Like,Commenti e Condivisione variano//
        
        public bool UpdateMyPostGo(string id)
        {
            // Returns true once the feed has been fetched and walked, even if some items had no
            // matching row or failed to update. It returns false when the download, parsing, date
            // handling or a lookup query throws.
            ServiceRest serv = new ServiceRest();
            Services s = new Services();
            try
            {
                serv.OpenConnection();
                // Throws when the stored Google value has no second ';'-separated field, which
                // ends the method through the outer catch with false.
                string Id_serv = GetIdGo(id);

                WebRequest request = WebRequest.Create("https://www.googleapis.com/plus/v1/people/" + Id_serv + "/activities/public?alt=json&maxResults=100&pp=1&key=YOUR_GOOGLE_API_KEY&fb_source=message");
                WebResponse response = request.GetResponse();
                Stream data = response.GetResponseStream();
                StreamReader reader = new StreamReader(data, Encoding.GetEncoding("utf-8"));
                string sJSON = reader.ReadToEnd();
                reader.Close();


                var js = new JavaScriptSerializer();
                
                // JavaScriptSerializer matches JSON keys to member names, so the feed's "object"
                // key is renamed to "oggetto" to land in Activity.oggetto. The pattern also allows
                // whitespace before the colon.
                string cut_ogg = Regex.Replace(sJSON, "\"object\"\\s*:", "\"oggetto\":");

                ActivityFeed result = js.Deserialize<ActivityFeed>(cut_ogg);

                
                // This is the month before the current one; in January AddMonths(-1) gives 12, so
                // the window reaches back across the year.
                int month = DateTime.Now.AddMonths(-1).Month;
                int day = DateTime.Now.Day;
                char[] delimiterChars = { 'T' };
                char[] delimiterChars2 = { '-' };

                foreach (Activity postGo in result.items)
                {
                    string Message = postGo.title;

               
                    string replies = postGo.oggetto.replies.totalItems;//comments
                    string plusoners = postGo.oggetto.plusoners.totalItems;
                    string resharers = postGo.oggetto.resharers.totalItems;//shares
                    string data_all = postGo.published;
                    // published is split at 'T' and its date part at '-', so for a value shaped
                    // year-month-dayThh:mm:ss, datemy[1] is the month and datemy[2] the day. Any
                    // other shape makes the index or int.Parse throw into the outer catch.
                    string[] datasplit = data_all.Split(delimiterChars);
                    string[] datemy = datasplit[0].Split(delimiterChars2);
                    int dy = int.Parse(datemy[2]);
                    int month1 = int.Parse(datemy[1]);

                    // Keeps posts from this month up to today's day, plus posts from last month on
                    // or after today's day. Example: today is day 15 of month 5. Day 10 of month 5
                    // and day 20 of month 4 pass, while day 10 of month 4 does not.
                    if ((dy <= day && month1 == DateTime.Now.Month) || (dy >= day && month1 == month))
                    {

                        
                            DataSet myds = new DataSet();
                            // A stored post is matched on the exact user id, the HTML-encoded
                            // title and the raw published string, the same values MyPostsGO and
                            // MyPostGoPrime write. This encoding has to stay the same as theirs.
                            string cmd = "SELECT Id FROM [Post] WHERE (Id_user = @id_user) and (Message = @message) and (Date = @date) and (SocialNetwork = 'Google')";
                            SqlCommand mycmd = new SqlCommand(cmd, serv.conn);
                            mycmd.Parameters.AddWithValue("@id_user", id ?? "");
                            mycmd.Parameters.AddWithValue("@message", HttpUtility.HtmlEncode(Message) ?? "");
                            mycmd.Parameters.AddWithValue("@date", data_all);
                            SqlDataAdapter da = new SqlDataAdapter(mycmd);
                            da.Fill(myds);
                            try
                            {

                                // When no row matches, Rows[0] throws and the inner catch only
                                // prints, so a feed item that was never imported is skipped rather
                                // than inserted.
                                string id_post = myds.Tables[0].Rows[0]["Id"].ToString();
                                da.Dispose();
                                string update = "UPDATE [Post] SET N_Likes=@likes,N_Comments=@comments,N_Shares=@shares WHERE (Id = @id_post) ";
                                SqlCommand myco = new SqlCommand(update, serv.conn);
                                // The three counts are bound as the strings read from the feed,
                                // and a null count becomes an empty string.
                                myco.Parameters.AddWithValue("@likes", plusoners ?? "");
                                myco.Parameters.AddWithValue("@comments", replies ?? "");
                                myco.Parameters.AddWithValue("@shares", resharers ?? "");
                                myco.Parameters.AddWithValue("@id_post", id_post);

                                myco.ExecuteNonQuery();



                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);

                            }
                    }
                }




            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                serv.CloseConnection();
                return false;
            }


            serv.CloseConnection();
            return true;
        }
        /// <summary>
        /// Imports the whole feed: every item with a non-empty title becomes a new [Post] row, with
        /// no check for rows already stored. In this document it is called from MyPostsGO for a
        /// user with no stored Google post.
        /// </summary>
        public bool MyPostGoPrime(string id) 
        {
            ServiceRest serv = new ServiceRest();

            try
            {
                serv.OpenConnection();
                string Id_serv = GetIdGo(id);

                WebRequest request = WebRequest.Create("https://www.googleapis.com/plus/v1/people/" + Id_serv + "/activities/public?alt=json&maxResults=100&pp=1&key=YOUR_GOOGLE_API_KEY&fb_source=message");
                WebResponse response = request.GetResponse();
                Stream data = response.GetResponseStream();
                StreamReader reader = new StreamReader(data, Encoding.GetEncoding("utf-8"));
                string sJSON = reader.ReadToEnd();
                reader.Close();


                var js = new JavaScriptSerializer();

                string cut_ogg = Regex.Replace(sJSON, "\"object\"\\s*:", "\"oggetto\":");

                ActivityFeed result = js.Deserialize<ActivityFeed>(cut_ogg);

                // The five arrays are parallel: index i holds the title, the published value and
                // the three counts of the i-th feed item.
                string[] title = new string[result.items.Count];
                string[] pub = new string[result.items.Count];
                string[] comm = new string[result.items.Count];
                string[] like = new string[result.items.Count];
                string[] share = new string[result.items.Count];

                int count = 0;

                foreach (Activity postGo in result.items)
                {
                    title[count] = postGo.title;

                    comm[count] = postGo.oggetto.replies.totalItems;
                    like[count] = postGo.oggetto.plusoners.totalItems;
                    share[count] = postGo.oggetto.resharers.totalItems;
                    pub[count] = postGo.published;
                    count++;

                    
                }

                // Rows are inserted from the last feed item to the first, the reverse of the order
                // the feed lists them.
                for (int i = count - 1; i >= 0; i--)
                {


                    // Items with a null or empty title are skipped, and their counts are never
                    // parsed.
                    if (title[i] != null && title[i] != "")
                    {
                        string sql = "INSERT INTO [Post](Id_user,Message,Date,SocialNetwork,N_Likes,N_Comments,N_Shares) values(@id_user,@message,@date,'Google',@likes,@comments,@shares)";

                        System.Diagnostics.Debug.Print("sql: "+sql);
                        SqlCommand myCommand = new SqlCommand(sql, serv.conn);
                        myCommand.Parameters.AddWithValue("@id_user", id ?? "");
                        myCommand.Parameters.AddWithValue("@message", HttpUtility.HtmlEncode(title[i]));
                        myCommand.Parameters.AddWithValue("@date", pub[i] ?? "");
                        // int.Parse throws on a missing or non-numeric count. The outer catch then
                        // returns false, and the rows inserted before that item stay in the table.
                        myCommand.Parameters.AddWithValue("@likes", int.Parse(like[i]));
                        myCommand.Parameters.AddWithValue("@comments", int.Parse(comm[i]));
                        myCommand.Parameters.AddWithValue("@shares", int.Parse(share[i]));
                        myCommand.ExecuteNonQuery();
                    }
                }






            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore GO prime");
                serv.CloseConnection();
                return false;
            }

            serv.CloseConnection();
            return true;
        }

        /// <summary>
        /// Adds new feed items for a user who already has Google posts stored. When the newest
        /// stored post cannot be read, it hands the work to MyPostGoPrime.
        /// </summary>
        public bool MyPostsGO(string id)
            
        {
            ServiceRest serv = new ServiceRest();
            Services s = new Services();
            try
            {
                serv.OpenConnection();
                // m stays null until the newest stored Message has been read, which lets the inner
                // catch tell that lookup failing apart from later failures.
                string m = null;
                bool imported = true;
                    try
                    {
                        DataSet myds = new DataSet();
                        // ORDER BY Date DESC puts the newest stored post in row 0; with no rows,
                        // Rows[0] throws before m is set.
                        string cmd = "SELECT Id_user,Message,Date FROM [Post] WHERE (Id_user = @id_user) and (SocialNetwork = 'Google') ORDER BY Date DESC";
                        SqlCommand mycmd = new SqlCommand(cmd, serv.conn);
                        mycmd.Parameters.AddWithValue("@id_user", id ?? "");
                        SqlDataAdapter da = new SqlDataAdapter(mycmd);
                        da.Fill(myds);
                        m = myds.Tables[0].Rows[0]["Message"].ToString();
                        string d = myds.Tables[0].Rows[0]["Date"].ToString();
                        da.Dispose();
                        string Id_serv = GetIdGo(id);

                        WebRequest request = WebRequest.Create("https://www.googleapis.com/plus/v1/people/" + Id_serv + "/activities/public?alt=json&maxResults=100&pp=1&key=YOUR_GOOGLE_API_KEY&fb_source=message");
                        WebResponse response = request.GetResponse();
                        Stream data = response.GetResponseStream();
                        StreamReader reader = new StreamReader(data, Encoding.GetEncoding("utf-8"));
                        string sJSON = reader.ReadToEnd();
                        reader.Close();

                       
                        var js = new JavaScriptSerializer();
             
                        string cut_ogg = Regex.Replace(sJSON, "\"object\"\\s*:", "\"oggetto\":");

                        ActivityFeed result = js.Deserialize<ActivityFeed>(cut_ogg);

                        string[] title = new string[result.items.Count];
                        string[] pub = new string[result.items.Count];
                        string[] comm = new string[result.items.Count];
                        string[] like = new string[result.items.Count];
                        string[] share = new string[result.items.Count];

                        int count = 0;
                        foreach (Activity postGl in result.items)
                        {
                            title[count] = postGl.title;

                            comm[count] = postGl.oggetto.replies.totalItems;//comments
                            like[count] = postGl.oggetto.plusoners.totalItems;
                            share[count] = postGl.oggetto.resharers.totalItems;//shares
                            pub[count] = postGl.published;
                            count++;
                            
                        }

                        // Items are inserted in feed order until the first one whose encoded title
                        // equals the stored Message, or whose published value equals the stored
                        // Date. That item and every later one count as already stored. Example:
                        // with stored Message "B" and a feed titled A, B, C, only A is inserted.
                        for (int i = 0; i < count; i++)

                        {
                            if (!(HttpUtility.HtmlEncode(title[i]) == m || pub[i] == d))
                            {
                                // An empty title is skipped but does not stop the loop, unlike a
                                // match with the stored post.
                                if ((title[i]).ToString() != "")
                                {//a volte mi prende la stringa vuota//
                                    
                                string sql = "INSERT INTO [Post](Id_user,Message,Date,SocialNetwork,N_Likes,N_Comments,N_Shares) values(@id_user,@message,@date,'Google',@likes,@comments,@shares)";
                                    SqlCommand myCommand = new SqlCommand(sql, serv.conn);
                                    myCommand.Parameters.AddWithValue("@id_user", id ?? "");
                                    myCommand.Parameters.AddWithValue("@message", HttpUtility.HtmlEncode(title[i]));
                                    myCommand.Parameters.AddWithValue("@date", pub[i] ?? "");
                                    myCommand.Parameters.AddWithValue("@likes", int.Parse(like[i]));
                                    myCommand.Parameters.AddWithValue("@comments", int.Parse(comm[i]));
                                    myCommand.Parameters.AddWithValue("@shares", int. Parse(share[i]));
                                    myCommand.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {//prendo tutti i messaggi//
                        Console.WriteLine(e.Message);
                        System.Diagnostics.Debug.Print("Chiamo GO Prime");
                        // The full import is only for a user with no stored Google post; any
                        // other failure is reported, and the stored posts are not imported again.
                        imported = m == null && MyPostGoPrime(id);

                    }

                // Runs after both the normal path and the inner catch; MyPostGoPrime uses its own
                // ServiceRest, so this closes only this method's connection.
                serv.CloseConnection();
                
                return imported;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore GO");
                serv.CloseConnection();
                return false;
            }
        }


        /// <summary>
        /// Reads the user's stored Google value through Services.ReadToken and returns its second
        /// ';'-separated field, which is the account id placed in the activities URL. A value with
        /// no ';' makes the indexing throw to the caller.
        /// </summary>
        private string GetIdGo(string id_google)
        {
            Services s = new Services();
            string str = "Google";
            string acc = s.ReadToken(id_google, str);
            char[] id = { ';' };
            string[] id_split = acc.Split(id);
            return id_split[1];

        }

    }
}
