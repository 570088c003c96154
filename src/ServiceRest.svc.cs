/*
 * Implements IServiceRest: it holds the SQL connection used by the import classes and forwards
 * each service call to a helper object. The connection string is read once from the LocalSqlServer
 * entry of the root Web.config into a static field, and every instance gets its own SqlConnection
 * built from it. Callers such as PostGO create an instance, call OpenConnection, run commands on
 * conn and finish with CloseConnection. UpdatePostsDB runs the Facebook, Twitter and Google import
 * and update steps for a user id. The remaining members each create a fresh User, Services,
 * PostFB, PostTW, PostGO or AlrilixInsight object and return its result.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using BraneVex.Service;
using BraneVex.Service.Google;
using BraneVex.Facebook;
using BraneVex.Twitter;
using System.Web.Configuration;


namespace BraneVex
{
    public class ServiceRest : IServiceRest
    {
        /// <summary>
        /// This static instance is what set_conn uses to call setting_connection.
        /// </summary>
        public static ServiceRest serv = new ServiceRest();
        
        /// <summary>
        /// Computed once per application domain when the class is first used, then passed to the
        /// SqlConnection of each instance created afterwards.
        /// </summary>
        public static string set_conn = serv.setting_connection();

        /// <summary>
        /// Each instance owns a separate connection, so classes that create their own ServiceRest
        /// never share one.
        /// </summary>
        public SqlConnection conn = new SqlConnection(set_conn);
        

        /// <summary>
        /// Returns the LocalSqlServer connection string from the site root Web.config. It returns
        /// the text "error" when the file has no connection strings or lacks that entry.
        /// </summary>
        public string setting_connection()
        {

            System.Configuration.Configuration rootWebConfig1 = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("/Web.config");
            if (0 < rootWebConfig1.ConnectionStrings.ConnectionStrings.Count)
            {
                ConnectionStringSettings connString = rootWebConfig1.ConnectionStrings.ConnectionStrings["LocalSqlServer"];
                if (null != connString)
                    return connString.ConnectionString;
                else return "error";
            }               
            else return "error";                        
        }


        /// <summary>
        /// A failed Open is only printed, so callers find out when their first command on conn
        /// throws.
        /// </summary>
        public void OpenConnection()
        {
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }


        /// <summary>
        /// Because this closes only an open connection, every exit path can call it, including a
        /// catch reached after Open failed.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Returns false when the user lookup or any import step throws. The bool results of the
        /// import methods are not checked, so a step that returns false still leaves this at true.
        /// </summary>
        public bool UpdatePostsDB(string id)
        {
            OpenConnection();
            try
            {
                DataSet myds = new DataSet();
                // num sizes the id array and bounds the copy loop, so it relies on the next query
                // returning that many rows for the same id.
                string count = "SELECT COUNT(Id) AS Tot FROM  [User] WHERE (Id = @id)";
                SqlCommand mycmd = new SqlCommand(count, conn);
                mycmd.Parameters.AddWithValue("@id", id ?? "");
                SqlDataAdapter da = new SqlDataAdapter(mycmd);
                da.Fill(myds);
                string c1 = myds.Tables[0].Rows[0]["Tot"].ToString();
                int num = int.Parse(c1);
                string[] Id_user = new string[num];

                DataSet myds1 = new DataSet();
                string cmd = "SELECT Id FROM [User] WHERE (Id = @id) ";
                SqlCommand mycmd1 = new SqlCommand(cmd, conn);
                mycmd1.Parameters.AddWithValue("@id", id ?? "");
                SqlDataAdapter da1 = new SqlDataAdapter(mycmd1);
                da1.Fill(myds1);
                // The connection is closed before the imports, which each open their own
                // ServiceRest connection. That is why the inner catch can return without calling
                // CloseConnection.
                CloseConnection();


                    for (int i = 0; i < num; i++)
                    {
                        Id_user[i] = myds1.Tables[0].Rows[i]["Id"].ToString();

                    }


                    try
                    {
                        // For each user the order is Facebook, Twitter, then Google, and each
                        // network imports new posts before refreshing stored counts. This way the
                        // rows MyPostsGO inserts already exist when UpdateMyPostGo looks them up.
                        // The first exception stops every remaining step and user.
                        for (int i = 0; i < num; i++)
                        {
                            PostFB fb = new PostFB();
                            fb.MyPostsFB(Id_user[i]);
                            fb.MyTagsFB(Id_user[i]);
                            fb.UpdateMyPostsFB(Id_user[i]);
                            Twitter.PostTW tw = new Twitter.PostTW();
                            tw.MyPostsTW(Id_user[i]);
                            tw.MyTagsTW(Id_user[i]);
                            tw.UpdateMyPostTW(Id_user[i]);
                            Service.Google.PostGO go = new Service.Google.PostGO();
                            go.MyPostsGO(Id_user[i]);
                            go.UpdateMyPostGo(Id_user[i]);
                         }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return false;
                    }

                    return true;

            }
                
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CloseConnection();
                return false;
            }
            
        }


        /// <summary>
        /// From here on each member builds a new helper object per call and forwards its arguments
        /// unchanged, so no state is kept between calls.
        /// </summary>
        public bool RegisterCompany(string email, string password, string logo, string name, string description)
        {

            User user = new User();
            return user.RegisterCompany(email, password, logo, name, description);

        }

        public string LoginCompany(string email, string password) //restituisce id
        {

            User user = new User();
            return user.LoginCompany(email, password);

        }

        public bool InsertToken(string id, string access_token, string service, string url)
        {
            Services s = new Services();
            return s.InsertToken(id, access_token, service, url);
        }

        public string[] GetPublicPage(string id, string service)
        {
            Services s = new Services();
            return s.GetPublicPage(id, service);

        }

        public bool InsertTokenPage(string id, string access_token, string service)
        {
            Services s = new Services();
            return s.InsertTokenPage(id, access_token, service);

        }


        public string[] GetDataUser(string id)
        {
            User d = new User();
            return d.GetDataUser(id);
        }


        public string[] GetServiceOn(string id)
        {
            User d = new User();
            return d.GetServiceOn(id);
        }

        public string[] GetAvatarUser(string id)
        {
           User d = new User();
           return d.GetAvatarUser(id);
        }

        public bool UpdateLogo(string id,string img)
        {
            User d = new User();
            return d.UpdateLogo(id, img);
        }



        public bool DeleteToken(string id, string service)
        {
            Services s = new Services();
            return s.DeleteToken(id, service);
        }

        /// <summary>
        /// where, start_offset and end_offset are passed through as strings; their meaning and
        /// checks belong to Services.GetMyPosts.
        /// </summary>
        public string[] GetMyPosts(string id, string where, string start_offset, string end_offset)
        {
            Services s = new Services();
            return s.GetMyPosts(id, where, start_offset, end_offset);
        }

        public string[] GetMyTags(string id, string where, string start_offset, string end_offset)
        {
            Services s = new Services();
            return s.GetMyTags(id, where, start_offset, end_offset);
        }

        public bool UpdateMyPostsFB(string id)
        {
            PostFB s = new PostFB();
            return s.UpdateMyPostsFB(id);
        }

        public bool MyPostsFB(string id)
        {
            PostFB s = new PostFB();
            return s.MyPostsFB(id);
        }



        public bool UpdateMyPostTW(string id)
        {
            PostTW s = new PostTW();
            return s.UpdateMyPostTW(id);
        }

        public bool MyPostsTW(string id)
        {
            PostTW s = new PostTW();
            return s.MyPostsTW(id);
        }

        public bool UpdateMyPostGo(string id)
        {
            PostGO s = new PostGO();
            return s.UpdateMyPostGo(id);
        }

        /// <summary>
        /// Called on its own, MyPostsGO opens a separate connection and does not refresh counts;
        /// UpdatePostsDB follows it with UpdateMyPostGo.
        /// </summary>
        public bool MyPostsGO(string id)
        {
            PostGO s = new PostGO();
            return s.MyPostsGO(id);
        }

        public bool MyTagsFB(string id)
        {
            PostFB s = new PostFB();
            return s.MyTagsFB(id);
        }

        public bool MyTagsTW(string id)
        {
            PostTW s = new PostTW();
            return s.MyTagsTW(id);
        }

        /// <summary>
        /// Cross-posting is offered here for Twitter and Facebook; this class has no Google
        /// counterpart.
        /// </summary>
        public bool CrossPostingTW(string id, string message)
        {
            PostTW s = new PostTW();
            return s.CrossPostingTW(id,message);
        }

        public bool CrossPostingFB(string id, string message)
        {
            PostFB s = new PostFB();
            return s.CrossPostingFB(id, message);
        }

        public bool DeletePost(string id,string service)
        {
            Services s = new Services();
            return s.DeletePost(id,service);

        }

        public bool N_Liker(string id, string service)
        {
            Services s = new Services();
            return s.N_Liker(id, service);

        }

        

        /*
         INDICE ENGAGEMENT
         */

        public float ApplauseRate(string id)
        {
            // The float rate members return AlrilixInsight's value as is, while InteractionRate,
            // Engagement_28 and Passion return string arrays from the same class.
            AlrilixInsight s = new AlrilixInsight();
            return s.ApplauseRate(id);
        }

        public float ApplauseRateFB(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.ApplauseRateFB(id);
        }

        public float ApplauseRateGO(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.ApplauseRateGO(id);
        }


        public float ConversationRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.ConversationRate(id);
        }

        public float ConversationRateFB(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.ConversationRateFB(id);
        }

        public float ConversationRateGO(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.ConversationRateGO(id);
        }

        public float AmplificationRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.AmplificationRate(id);
        }

        public float AmplificationRateTW(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.AmplificationRateTW(id);
        }

        public float AmplificationRateGO(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.AmplificationRateGO(id);
        }


        public string[] InteractionRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.InteractionRate(id);
        }

        public string[] Engagement_28(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.Engagement_28(id);
        }


        public string[] Passion(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            return s.Passion(id);
        }

    }
}
