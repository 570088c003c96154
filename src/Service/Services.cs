/*
 * Stores and reads each user's social network access tokens, avatar addresses, audience counts and
 * post listings in SQL Server tables keyed by user Id, and calls Facebook and Twitter through
 * their client libraries. The service name passed in picks the column to read or write, quoted by
 * Column where it is built from the argument. Most methods share the ServiceRest held in a field
 * and wrap their commands in OpenConnection and CloseConnection on its conn, while GetMyPosts,
 * GetMyTags and DeletePost each make their own. InsertToken calls ReadService to choose insert or
 * update and then records the avatar, and N_Liker fetches a count remotely before writing it.
 * Failures are mostly caught, printed and turned into false, "0" or null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using Facebook;
using Twitterizer;
using System.Diagnostics;

namespace BraneVex.Service
{
    class Services
    {
        /// <summary>
        /// Shared by every method except GetMyPosts, GetMyTags and DeletePost. Its conn carries all
        /// their commands, so methods that call each other (InsertToken with ReadService, N_Liker
        /// and GetPublicPage with ReadToken) open and close this one connection in turn.
        /// </summary>
        private ServiceRest service1 = new ServiceRest();

        /// <summary>
        /// Wraps an identifier in SQL Server brackets and doubles any ']' inside it, so a service
        /// name can stand as a column name. For example, "Face]book" becomes "[Face]]book]", and
        /// null becomes "[]".
        /// </summary>
        private static String Column(String name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Stores the token in the user's [Service] row under the column named by service. It
        /// inserts a row when ReadService finds none and updates it otherwise, then calls
        /// InsertAvatar or UpdateAvatar to match. Both paths return true, and a SQL exception here
        /// is not caught.
        /// </summary>
        public bool InsertToken(string id,string access_token,string service,string url)
        {
            // ReadService runs its query on service1.conn without calling OpenConnection itself.
            service1.OpenConnection();
            String result = ReadService(id);
            // ReadService answers "0" when no [Service] row has this Id.
            if (result == "0")
            {
                service1.OpenConnection();
                // Only the column name is built into the text. Id and token go in as parameters,
                // with null sent as an empty string. string.Format has no placeholders here, so
                // the text passes through unchanged.
                String sSQL = string.Format("INSERT INTO [Service](Id," + Column(service) + ") values(@id,@token)");
                SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                cmd.Parameters.AddWithValue("@id", id ?? "");
                cmd.Parameters.AddWithValue("@token", access_token ?? "");
                cmd.ExecuteNonQuery();
                service1.CloseConnection();
                

                // The raw token is passed on because, for Facebook, InsertAvatar appends it to url
                // to fetch the picture.
                InsertAvatar(id, access_token, url,service);
                return true;
            }
            else
            {
                // ReadService closed the connection after finding the row, so it is opened again
                // before the UPDATE.
                service1.OpenConnection();
                String sSQL = string.Format("UPDATE [Service] SET " + Column(service) + "=@token WHERE (Id = @id) ");
                SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                cmd.Parameters.AddWithValue("@token", access_token ?? "");
                cmd.Parameters.AddWithValue("@id", id ?? "");
                cmd.ExecuteNonQuery();
                service1.CloseConnection();
                UpdateAvatar(id, access_token, url,service);
                
                return true;
            }
        }

        /// <summary>
        /// Reads the stored token, asks the Graph API for the user's id, then asks for their
        /// accounts with name, access_token and category. It returns up to ten entries formatted as
        /// "name;access_token". For any service other than "Facebook", the ten slots stay null.
        /// </summary>
        public String[] GetPublicPage(string id,string service)
        {
            String access_token = ReadToken(id, service);
            // Each account keeps its own index. A skipped "Application" account leaves a null gap
            // instead of shifting later ones: if account 1 is an Application, result[1] is null
            // and account 2 lands in result[2].
            String[] result = new String[10];
            if (service == "Facebook")
            {
                FacebookClient client = new FacebookClient(access_token);

                dynamic me = client.Get("me" );
                string myId = me.id;

                dynamic myPicture = client.Get(myId + "?fields=accounts.fields(name,access_token,category)");

                // Reading past the end of data throws inside the try and is printed. Fewer than
                // ten accounts just leave trailing nulls.
                for (var i = 0; i < 10; i++)
                {
                    try
                    {
                        if (myPicture.accounts.data[i].category != "Application")
                        {
                            result[i] = myPicture.accounts.data[i].name + ";" + myPicture.accounts.data[i].access_token;
                        }
                    }
                    catch (Exception e)
                    {
                        
                        Debug.Print("C: " + e.Message);
                    }
                }

              
            }
            return result;
        }


        /// <summary>
        /// Overwrites the token column of an existing [Service] row with no existence check. An Id
        /// with no row updates nothing and still returns true. An exception is printed, the
        /// connection is closed, and false is returned.
        /// </summary>
        public bool InsertTokenPage(string id, string access_token, string service)
        {
           
            service1.OpenConnection();
            try
            {
                String sSQL = string.Format("UPDATE [Service] SET " + Column(service) + "=@token WHERE (Id = @id) ");
                Debug.Print(sSQL);
                SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                cmd.Parameters.AddWithValue("@token", access_token ?? "");
                cmd.Parameters.AddWithValue("@id", id ?? "");
                cmd.ExecuteNonQuery();
                service1.CloseConnection();
                return true;
            }
            catch(Exception e) {
                Debug.Print(e.Message);
                service1.CloseConnection();
                return false;
                 }
           

           
        
        }

        /// <summary>
        /// Returns id when [Service] has a row with that Id and "0" otherwise. A missing row shows
        /// up as the exception from Rows[0], which is caught. The connection is closed only on the
        /// found path.
        /// </summary>
        private String ReadService(String id)
        {
            DataSet userDataSet = new DataSet();

            String sSQL = string.Format("SELECT Id FROM [Service] WHERE (Id = @id) ");
            SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
            cmd.Parameters.AddWithValue("@id", id ?? "");
            SqlDataAdapter userDataAdapter = new SqlDataAdapter(cmd);
            userDataAdapter.Fill(userDataSet);
            try
            {
                // The value is never used. Reading Rows[0] only serves to throw when no row
                // matched.
                string example = userDataSet.Tables[0].Rows[0]["Id"].ToString();
                userDataAdapter.Dispose();
                service1.CloseConnection();
                return id; //ID ENCONTRADO
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "0";
            }


        }

        /// <summary>
        /// For Facebook, it requests url followed by token and stores the response's ResponseUri,
        /// the address that finally answered. For Twitter and Google it stores url itself. Each
        /// stores the value both as [User].Logo and in a new [AvatarSN] row. Other service names
        /// write nothing. Errors are printed and swallowed, so InsertToken still returns true.
        /// </summary>
        private void InsertAvatar(String id, String token, String url, String service)
        {
            Console.WriteLine(url);
            try
            
            {
                service1.OpenConnection();
                if (service == "Facebook")
                {
                    // The token is appended with nothing in between, so url must already end where
                    // the token belongs.
                    System.Net.WebRequest req = System.Net.WebRequest.Create(url + token);
                    System.Net.WebResponse response = req.GetResponse();

                    String sSQL = string.Format("UPDATE [User] SET Logo=@logo WHERE (Id = @id) ");

                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@logo", response.ResponseUri.ToString());
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();

                    String sSQL1 = string.Format("INSERT INTO [AvatarSN](Id," + Column(service) + ") values(@id,@logo)");

                    SqlCommand cmd1 = new SqlCommand(sSQL1, service1.conn);
                    cmd1.Parameters.AddWithValue("@id", id ?? "");
                    cmd1.Parameters.AddWithValue("@logo", response.ResponseUri.ToString());
                    cmd1.ExecuteNonQuery();
                }
                // For these networks the caller passes the picture address in url, and token goes
                // unused.
                if (service == "Twitter" || service == "Google")
                {


                    String sSQL = string.Format("UPDATE [User] SET Logo=@logo WHERE (Id = @id) ");

                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@logo", url ?? "");
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();

                    String sSQL1 = string.Format("INSERT INTO [AvatarSN](Id," + Column(service) + ") values(@id,@logo)");

                    SqlCommand cmd1 = new SqlCommand(sSQL1, service1.conn);
                    cmd1.Parameters.AddWithValue("@id", id ?? "");
                    cmd1.Parameters.AddWithValue("@logo", url ?? "");
                    cmd1.ExecuteNonQuery();
                }
                service1.CloseConnection();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            
               

          
        }

        /// <summary>
        /// Takes the avatar from the same sources as InsertAvatar, but only updates the network's
        /// column in the existing [AvatarSN] row. [User].Logo is left as it was. The column is
        /// written literally per branch, so only Facebook, Twitter and Google have any effect.
        /// </summary>
        private void UpdateAvatar(String id, String token, String url, String service)
        {
            Console.WriteLine(url);
            try
            {
                service1.OpenConnection();
                if (service == "Facebook")
                {
                    System.Net.WebRequest req = System.Net.WebRequest.Create(url + token);
                    System.Net.WebResponse response = req.GetResponse();

                    String sSQL = string.Format("UPDATE [AvatarSN] SET Facebook=@logo WHERE (Id = @id) ");

                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@logo", response.ResponseUri.ToString());
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();
                }
                if (service == "Twitter")
                {


                    String sSQL = string.Format("UPDATE [AvatarSN] SET Twitter=@logo WHERE (Id = @id) ");

                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@logo", url ?? "");
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();
                }
                if (service == "Google")
                {
                    String sSQL = string.Format("UPDATE [AvatarSN] SET Google=@logo WHERE (Id = @id) ");

                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@logo", url ?? "");
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();
                }
                service1.CloseConnection();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Blanks the network's token in [Service] and its avatar in [AvatarSN] by setting both to
        /// an empty string, without deleting rows. The rows remain, so a later InsertToken takes
        /// its update path. Any other service name changes nothing and still returns true.
        /// </summary>
        public bool DeleteToken(String id,string service)
        {
            try
            {
                service1.OpenConnection();
                if (service == "Facebook")
                {
                    String sSQL = string.Format("UPDATE [Service] SET Facebook='' WHERE (Id = @id) ");
                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();

                    String sSQL1 = string.Format("UPDATE [AvatarSN] SET Facebook='' WHERE (Id = @id) ");
                    SqlCommand cmd1 = new SqlCommand(sSQL1, service1.conn);
                    cmd1.Parameters.AddWithValue("@id", id ?? "");
                    cmd1.ExecuteNonQuery();
                }
                if (service == "Twitter")
                {
                    String sSQL = string.Format("UPDATE [Service] SET Twitter='' WHERE (Id = @id) ");
                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();

                    String sSQL1 = string.Format("UPDATE [AvatarSN] SET Twitter='' WHERE (Id = @id) ");
                    SqlCommand cmd1 = new SqlCommand(sSQL1, service1.conn);
                    cmd1.Parameters.AddWithValue("@id", id ?? "");
                    cmd1.ExecuteNonQuery();
                }
                if (service == "Google")
                {
                    String sSQL = string.Format("UPDATE [Service] SET Google='' WHERE (Id = @id) ");
                    SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();

                    String sSQL1 = string.Format("UPDATE [AvatarSN] SET Google='' WHERE (Id = @id) ");
                    SqlCommand cmd1 = new SqlCommand(sSQL1, service1.conn);
                    cmd1.Parameters.AddWithValue("@id", id ?? "");
                    cmd1.ExecuteNonQuery();
                }
                
            

                

                service1.CloseConnection();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        
        }

      

        /// <summary>
        /// Returns the value in the column named by service for this Id, or "0" when no row exists
        /// or the read fails. A token blanked by DeleteToken comes back as "", and a NULL column
        /// also gives "", since DBNull converts to an empty string.
        /// </summary>
        public String ReadToken(String id,String service)
        {
            DataSet userDataSet = new DataSet();

            String sSQL = string.Format("SELECT " + Column(service) + " FROM [Service] WHERE (Id = @id) ");
            SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
            cmd.Parameters.AddWithValue("@id", id ?? "");
            SqlDataAdapter userDataAdapter = new SqlDataAdapter(cmd);
            userDataAdapter.Fill(userDataSet);
            try
            {
                // Indexing by service works because the SELECT names exactly that column. The
                // brackets added by Column are not part of the result's column name.
                string token = userDataSet.Tables[0].Rows[0][service].ToString();
                userDataAdapter.Dispose();
                service1.CloseConnection();
                return token;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "0";
            }


        }

        /// <summary>
        /// Returns rows startO to endO-1 of the user's posts, newest first. Each row's fields are
        /// joined by "+-+" in this order: Message, Date, SocialNetwork, Picture, N_Likes,
        /// N_Comments, N_Shares. where is appended after the Id filter, so it must be empty or
        /// begin with a connective such as AND. For example, offsets "0" and "8" select TOP(8) and
        /// fill result[0] through result[7].
        /// </summary>
        public String[] GetMyPosts(string id, string where,String start_offset, String end_offset)
        {
            
            ServiceRest service = new ServiceRest();
            service.OpenConnection();
            try
            {
                // A non-numeric offset throws here, and the outer catch returns null.
                int startO = Int32.Parse(start_offset);
                int endO = Int32.Parse(end_offset);
                String[] result = new String[16];

                DataSet UDataSet = new DataSet();

                // TOP(endO) fetches just enough rows to reach the end of the window. Rows before
                // startO are fetched too and skipped by the loop.
                String sSQL = string.Format("SELECT TOP(" + endO + ") Id_user,Message,Date,Picture,SocialNetwork,N_Likes,N_Comments,N_Shares FROM [Post] WHERE Id_user=@id " +
                where + " ORDER BY Date DESC");
                Debug.Print("SQL: " + sSQL);
                SqlCommand cmd = new SqlCommand(sSQL, service.conn);
                cmd.Parameters.AddWithValue("@id", id ?? "");
                SqlDataAdapter UDataAdapter = new SqlDataAdapter(cmd);

                UDataAdapter.Fill(UDataSet);
                int j = 0;
                // When fewer rows exist than endO, Rows[i] throws and the catch moves i past endO
                // to end the loop, leaving later slots null. The result has only 16 slots, so a
                // wider window also stops there once writing result[16] throws.
                for (int i = startO; i < endO; i++)
                {
                    try
                    {
                        if (UDataSet.Tables[0].Rows[i]["Message"] != null)
                        {
                         
                            DateTime date = Convert.ToDateTime(UDataSet.Tables[0].Rows[i]["Date"]);
                            // The stored Date is shifted by two hours and then formatted with the
                            // current culture's default pattern.
                            date = date.AddHours(2.0);

                            result[j] = UDataSet.Tables[0].Rows[i]["Message"].ToString() + "+-+" + date.ToString() +
                                            "+-+" + UDataSet.Tables[0].Rows[i]["SocialNetwork"].ToString() +
                                            "+-+" + UDataSet.Tables[0].Rows[i]["Picture"].ToString() +
                                            "+-+" + UDataSet.Tables[0].Rows[i]["N_Likes"].ToString() +
                                            "+-+" + UDataSet.Tables[0].Rows[i]["N_Comments"].ToString() +
                                            "+-+" + UDataSet.Tables[0].Rows[i]["N_Shares"].ToString();
                            // Decoding runs over the whole joined string, so HTML entities in any
                            // field are turned back into characters, for example "&amp;" into "&".
                            result[j] = System.Web.HttpUtility.HtmlDecode(result[j]);
                            j = j + 1;
                        }
                        else { i = endO + 1; }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        i= endO + 1;
                    }
                }
                service.CloseConnection();
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                service.CloseConnection();
                return null;
            }

        }

        /// <summary>
        /// Uses the same windowing, 16-slot limit and two-hour shift as GetMyPosts, but reads
        /// [TagPost]. Each entry joins Tag, Img_Tag, Message, Date, SocialNetwork and Picture with
        /// "+-+".
        /// </summary>
        public String[] GetMyTags(string id, string where, String start_offset, String end_offset)
        {

            ServiceRest service = new ServiceRest();
            service.OpenConnection();
            try
            {
                int startO = Int32.Parse(start_offset);
                int endO = Int32.Parse(end_offset);
                String[] result = new String[16];

                DataSet UDataSet = new DataSet();

                String sSQL = string.Format("SELECT TOP(" + endO + ") Id_user,Tag,Message,Date,Picture,SocialNetwork,Img_Tag FROM [TagPost] WHERE Id_user=@id " +
                where + " ORDER BY Date DESC");
                Debug.Print("SQL: " + sSQL);
                SqlCommand cmd = new SqlCommand(sSQL, service.conn);
                cmd.Parameters.AddWithValue("@id", id ?? "");
                SqlDataAdapter UDataAdapter = new SqlDataAdapter(cmd);

                UDataAdapter.Fill(UDataSet);

                int j = 0;
                for (int i = startO; i < endO; i++)
                {
                    try
                    {
                        // This print reads Message before the check below, so a row index past the
                        // end throws here and the catch ends the loop.
                        Debug.Print("A: " + UDataSet.Tables[0].Rows[i]["Message"].ToString());
                        if (UDataSet.Tables[0].Rows[i]["Message"] != null)
                        {

                            DateTime date = Convert.ToDateTime(UDataSet.Tables[0].Rows[i]["Date"]);
                            date = date.AddHours(2.0);

                            result[j] = UDataSet.Tables[0].Rows[i]["Tag"].ToString() + "+-+" +
                                UDataSet.Tables[0].Rows[i]["Img_Tag"].ToString() + "+-+" +
                                                UDataSet.Tables[0].Rows[i]["Message"].ToString() + "+-+" + date.ToString() +
                                                "+-+" + UDataSet.Tables[0].Rows[i]["SocialNetwork"].ToString() +
                                                "+-+" + UDataSet.Tables[0].Rows[i]["Picture"].ToString();
                            result[j] = System.Web.HttpUtility.HtmlDecode(result[j]);
                            j = j + 1;
                        }
                        else { i = endO+1; }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine (e.Message);
                        i =  endO + 1;
                    }
                }
                service.CloseConnection();
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                service.CloseConnection();
                return null;
            }

        }

        /// <summary>
        /// Deletes all of the user's [Post] and [TagPost] rows for the given network, on a
        /// connection of its own. The two deletes are separate commands, so if the second one
        /// throws, the first stays done and false is returned.
        /// </summary>
        public bool DeletePost(string id,string service)
        {
             ServiceRest ser = new ServiceRest();
              ser.OpenConnection();
            try
            {
                String sSQL = string.Format("DELETE FROM [Post] WHERE (id_user=@id AND SocialNetwork=@service)");
                SqlCommand cmd = new SqlCommand(sSQL, ser.conn);
                cmd.Parameters.AddWithValue("@id", id ?? "");
                cmd.Parameters.AddWithValue("@service", service ?? "");
                cmd.ExecuteNonQuery();

                String sSQL1 = string.Format("DELETE FROM [TagPost] WHERE (id_user=@id AND SocialNetwork=@service)");
                SqlCommand cmd1 = new SqlCommand(sSQL1, ser.conn);
                cmd1.Parameters.AddWithValue("@id", id ?? "");
                cmd1.Parameters.AddWithValue("@service", service ?? "");
                cmd1.ExecuteNonQuery();

                ser.CloseConnection();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                ser.CloseConnection();
                return false;
            }

        }
        /// <summary>
        /// Fetches an audience count from the network and writes it to the user's [Liker] row under
        /// the column named by service. For Facebook this is the "likes" field of the "me" object;
        /// for Twitter it is the follower collection's size. Google and any other name store 0.
        /// False comes only from a failed remote call, and exceptions from the fallback INSERT
        /// propagate.
        /// </summary>
        public bool N_Liker(string id, string service)
        {
            service1.OpenConnection();
            int result=0;
            char[] delimiterChars = { ';' };
            String token = ReadToken(id, service);
            if (service == "Facebook")
            {
                 try
                    {
                        FacebookClient fb2 = new FacebookClient(token);
                        dynamic myInfo = fb2.Get("me");
                        // The likes field is converted to text and parsed. A missing or
                        // non-numeric value throws, and the method returns false before touching
                        // [Liker].
                        String s = (myInfo.likes.ToString());
                        result = Int32.Parse(s);
                        
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return false;
                    }
            }

            if (service == "Twitter")
            {
                try
                {
                    // A Twitter token is read as "accessToken;accessSecret". Without a ';' (for
                    // example, the "0" that ReadToken gives when no row exists), words[1] throws
                    // and false is returned.
                    string[] words = token.Split(delimiterChars);
                    String accessToken=words[0];
                    String accessSecret=words[1];

                    // OAuth needs two pairs: the consumer pair identifies the application, and the
                    // access pair identifies the user.
                    OAuthTokens access = new OAuthTokens();
                    access.ConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
                    access.ConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";
                    access.AccessToken = accessToken;
                    access.AccessTokenSecret = accessSecret;

                    TwitterResponse<TwitterUserCollection> responseFollowers = TwitterFriendship.Followers(access);
                    result=responseFollowers.ResponseObject.Count;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return false;
                }
            }
            if (service == "Google")
            {
                result = 0;
            }

            // The update-or-insert choice rests on an exception: Rows[0] throws when the user has
            // no [Liker] row, and the catch inserts one. Any other failure in this block, such as
            // a failed UPDATE, also ends in that INSERT.
            try
            {
                service1.OpenConnection();

                DataSet UDataSet = new DataSet();

                String sSQL = string.Format("SELECT Id FROM [Liker] WHERE (Id = @id) ");
                SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
                cmd.Parameters.AddWithValue("@id", id ?? "");
                SqlDataAdapter UDataAdapter = new SqlDataAdapter(cmd);
                UDataAdapter.Fill(UDataSet);
                // The Id is read only so that a missing row throws. Its value is used for nothing
                // but the debug print.
                string example = UDataSet.Tables[0].Rows[0]["Id"].ToString();
                Debug.Print("ID: " + example);

                UDataAdapter.Dispose();


                String sSQL2 = string.Format("UPDATE [Liker] SET " + Column(service) + "=@result WHERE (Id = @id) ");
                Debug.Print(sSQL2);
                SqlCommand cmd2 = new SqlCommand(sSQL2, service1.conn);
                cmd2.Parameters.AddWithValue("@result", result);
                cmd2.Parameters.AddWithValue("@id", id ?? "");
                cmd2.ExecuteNonQuery();

                service1.CloseConnection();
                




            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                service1.OpenConnection();
                String sSQL1 = string.Format("INSERT INTO [Liker](Id," + Column(service) + ") values(@id,@result)");
                Debug.Print(sSQL1);

                SqlCommand cmd1 = new SqlCommand(sSQL1, service1.conn);
                cmd1.Parameters.AddWithValue("@id", id ?? "");
                cmd1.Parameters.AddWithValue("@result", result);
                cmd1.ExecuteNonQuery();
                service1.CloseConnection();
            }
            return true;
        }
    }
}
