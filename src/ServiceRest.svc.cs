using System;
using System.Linq;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using BraneVex.Service;
using BraneVex.Service.Google;
using BraneVex.Facebook;
using BraneVex.Twitter;
using BraneVex;
using System.Web.Configuration;


namespace BraneVex
{
    public class ServiceRest : IServiceRest
    {
        public static ServiceRest serv = new ServiceRest();
        
        public static string set_conn = serv.setting_connection();

        public SqlConnection conn = new SqlConnection(set_conn);
        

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

        public bool UpdatePostsDB(string id)
        {
            OpenConnection();
            try
            {
                DataSet myds = new DataSet();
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
                CloseConnection();


                    for (int i = 0; i < num; i++)
                    {
                        Id_user[i] = myds1.Tables[0].Rows[i]["Id"].ToString();

                    }


                    try
                    {
                        for (int i = 0; i < num; i++)
                        {
                            PostFB fb = new PostFB();
                            bool a_1 = fb.MyPostsFB(Id_user[i]);
                            bool a_2 = fb.MyTagsFB(Id_user[i]);
                            bool a_3 = fb.UpdateMyPostsFB(Id_user[i]);
                            Twitter.PostTW tw = new Twitter.PostTW();
                            bool a_4 = tw.MyPostsTW(Id_user[i]);
                            bool a_5 = tw.MyTagsTW(Id_user[i]);
                            bool a_6 = tw.UpdateMyPostTW(Id_user[i]);
                            Service.Google.PostGO go = new Service.Google.PostGO();
                            bool a_7 = go.MyPostsGO(Id_user[i]);
                            bool a_8 = go.UpdateMyPostGo(Id_user[i]);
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


        public bool RegisterCompany(string email, string password, string logo, string name, string description)
        {

            User neww = new User();
            bool a = neww.RegisterCompany(email, password, logo, name, description);
            return a;

        }

        public string LoginCompany(string email, string password) //restituisce id
        {

            User neww = new User();
            string a = neww.LoginCompany(email, password);
            return a;

        }

        public bool InsertToken(string id, string access_token, string service, string url)
        {
            Services s = new Services();
            bool a = s.InsertToken(id, access_token, service, url);

            return a;
        }

        public string[] GetPublicPage(string id, string service)
        {
            Services s = new Services();
            string[] a = s.GetPublicPage(id, service);
            return a;

        }

        public bool InsertTokenPage(string id, string access_token, string service)
        {
            Services s = new Services();
            bool a = s.InsertTokenPage(id, access_token, service);

            return a;

        }


        public string[] GetDataUser(string id)
        {
            User d = new User();
            string[] a = d.GetDataUser(id);
            return a;
        }


        public string[] GetServiceOn(string id)
        {
            User d = new User();
            string[] a = d.GetServiceOn(id);
            return a;
        }

        public string[] GetAvatarUser(string id)
        {
           User d = new User();
           string[] a = d.GetAvatarUser(id);
            return a;
        }

        public bool UpdateLogo(string id,string img)
        {
            User d = new User();
            bool a = d.UpdateLogo(id, img);
            return a;
        }



        public bool DeleteToken(string id, string service)
        {
            Services s = new Services();
            bool a = s.DeleteToken(id, service);
            return a;
        }

        public string[] GetMyPosts(string id, string where, string start_offset, string end_offset)
        {
            Services s = new Services();
            string[] a = s.GetMyPosts(id, where, start_offset, end_offset);
            return a;
        }

        public string[] GetMyTags(string id, string where, string start_offset, string end_offset)
        {
            Services s = new Services();
            string[] a = s.GetMyTags(id, where, start_offset, end_offset);
            return a;
        }

        public bool UpdateMyPostsFB(string id)
        {
            PostFB s = new PostFB();
            bool a = s.UpdateMyPostsFB(id);
            return a;
        }

        public bool MyPostsFB(string id)
        {
            PostFB s = new PostFB();
            bool a = s.MyPostsFB(id);
            return a;
        }



        public bool UpdateMyPostTW(string id)
        {
            PostTW s = new PostTW();
            bool a = s.UpdateMyPostTW(id);
            return a;
        }

        public bool MyPostsTW(string id)
        {
            PostTW s = new PostTW();
            bool a = s.MyPostsTW(id);
            return a;
        }

        public bool UpdateMyPostGo(string id)
        {
            PostGO s = new PostGO();
            bool a = s.UpdateMyPostGo(id);
            return a;
        }

        public bool MyPostsGO(string id)
        {
            PostGO s = new PostGO();
            bool a = s.MyPostsGO(id);
            return a;
        }

        public bool MyTagsFB(string id)
        {
            PostFB s = new PostFB();
            bool a = s.MyTagsFB(id);
            return a;
        }

        public bool MyTagsTW(string id)
        {
            PostTW s = new PostTW();
            bool a = s.MyTagsTW(id);
            return a;
        }

        public bool CrossPostingTW(string id, string message)
        {
            PostTW s = new PostTW();
            bool a = s.CrossPostingTW(id,message);
            return a;
        }

        public bool CrossPostingFB(string id, string message)
        {
            PostFB s = new PostFB();
            bool a = s.CrossPostingFB(id, message);
            return a;
        }

        public bool DeletePost(string id,string service)
        {
            Services s = new Services();
            bool a = s.DeletePost(id,service);
            return a;

        }

        public bool N_Liker(string id, string service)
        {
            Services s = new Services();
            bool a = s.N_Liker(id, service);
            return a;

        }

        

        /*
         INDICE ENGAGEMENT
         */

        public float ApplauseRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.ApplauseRate(id);
            return a;
        }

        public float ApplauseRateFB(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.ApplauseRateFB(id);
            return a;
        }

        public float ApplauseRateGO(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.ApplauseRateGO(id);
            return a;
        }


        public float ConversationRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.ConversationRate(id);
            return a;
        }

        public float ConversationRateFB(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.ConversationRateFB(id);
            return a;
        }

        public float ConversationRateGO(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.ConversationRateGO(id);
            return a;
        }

        public float AmplificationRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.AmplificationRate(id);
            return a;
        }

        public float AmplificationRateTW(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.AmplificationRateTW(id);
            return a;
        }

        public float AmplificationRateGO(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            float a = s.AmplificationRateGO(id);
            return a;
        }


        public string[] InteractionRate(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            string[] a = s.InteractionRate(id);
            return a;
        }

        public string[] Engagement_28(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            string[] a = s.Engagement_28(id);
            return a;
        }


        public string[] Passion(string id)
        {
            AlrilixInsight s = new AlrilixInsight();
            string[] a = s.Passion(id);
            return a;
        }

    }
}
