using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraneVex.Tests
{
    // Helpers of the tests: a registered company, rows read and written straight in the database,
    // and the data files of the stand-ins (each test writes the whole file it needs).
    static class Fixture
    {
        public static readonly ServiceRest Service = new ServiceRest();

        static Fixture()
        {
            new GooglePlus.GooglePlusModule().Init(null);
        }

        public static string Unique()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static string NewUser()
        {
            string email = Unique() + "@example.com";
            Assert.True(Service.RegisterCompany(email, "secret", "logo.png", "Company", "About us"));
            string id = Service.LoginCompany(email, "secret");
            Assert.NotEqual("0", id);
            return id;
        }

        // Values are passed as @p0, @p1, ...
        public static DataTable Query(string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(ServiceRest.set_conn))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                DataTable table = new DataTable();
                new SqlDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        public static int Count(string id, string table, string network)
        {
            return Convert.ToInt32(Query("SELECT COUNT(*) AS n FROM [" + table + "] WHERE Id_user = @p0 AND SocialNetwork = @p1", id, network).Rows[0]["n"]);
        }

        // Connections a job leaves open: the database sessions that three more runs of it add
        // after a first one. A closed connection goes back to the pool and is used again, so a job
        // that closes its connections adds none. The pool is emptied first, connections that
        // earlier jobs left open included, so that it has room to grow. (The SQL Server stand-in
        // holds one PostgreSQL connection for each session.)
        public static int SessionsLeftOpen(Action job)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SqlConnection.ClearAllPools();
            job();
            int before = Sessions();
            for (int i = 0; i < 3; i++)
                job();
            return Sessions() - before;
        }

        static int Sessions()
        {
            return Convert.ToInt32(Query("SELECT COUNT(*) AS n FROM pg_stat_activity WHERE datname = current_database()").Rows[0]["n"]);
        }

        public static void AddPost(string id, string network, string message, DateTime date, int likes, int comments, int shares)
        {
            Query("INSERT INTO [Post](Id_user,Message,Date,Picture,SocialNetwork,N_Likes,N_Comments,N_Shares) VALUES(@p0,@p1,@p2,'',@p3,@p4,@p5,@p6)",
                id, message, date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), network, likes, comments, shares);
        }

        static string DataFile(string setting)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[setting]);
        }

        public static void WriteData(string setting, object data)
        {
            File.WriteAllText(DataFile(setting), JsonConvert.SerializeObject(data));
        }

        public static JToken ReadData(string setting)
        {
            return JToken.Parse(File.ReadAllText(DataFile(setting)));
        }

        public static string Iso(DateTime time, string format)
        {
            return time.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
