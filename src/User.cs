/*
 * Reads and writes company accounts in the [User], [AvatarSN] and [Service] tables through
 * parameterized SQL. Each public method hands its statement and its name, value pairs to Execute
 * or ReadRow. Those call service1.OpenConnection, build the command on service1.conn, run it, call
 * service1.CloseConnection, and turn any exception into 0 or null. Callers therefore see a failure
 * only as false, "0" or null, with the message written to the console.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BraneVex
{
    class User
    {
        private ServiceRest service1 = new ServiceRest();

        public bool RegisterCompany(string email, string password, string logo, string name, string description)
        {
            // True when at least one row was inserted; any SQL error is caught in Execute and
            // comes back as false.
            return Execute("INSERT INTO [User](Email,Password,Logo,Name,Description) values(@email,@password,@logo,@name,@description)",
                "@email", email, "@password", password, "@logo", logo, "@name", name, "@description", description) > 0;
        }

        public string LoginCompany(string email, string password)
        {
            DataRow row = ReadRow("SELECT Id FROM [User] WHERE (Email = @email) AND (Password = @password)", "@email", email, "@password", password);
            // Id is returned as text, and "0" also stands for no match or a failed query, so an
            // account with Id 0 could not be told apart from a failure.
            return row == null ? "0" : row["Id"].ToString();
        }

        public string[] GetDataUser(string id)
        {
            DataRow row = ReadRow("SELECT Email,Name,Description,Logo FROM [User] WHERE (Id = @id)", "@id", id);
            // The array order is Email, Name, Description, Logo, and a NULL column turns into ""
            // because DBNull.ToString gives an empty string.
            return row == null ? null : new string[] { row["Email"].ToString(), row["Name"].ToString(), row["Description"].ToString(), row["Logo"].ToString() };
        }

        public bool UpdateLogo(string id, string img)
        {
            return Execute("UPDATE [User] SET Logo=@logo WHERE (Id = @id)", "@logo", img, "@id", id) > 0;
        }

        public string[] GetAvatarUser(string id)
        {
            DataRow row = ReadRow("SELECT Facebook,Twitter,Google FROM [AvatarSN] WHERE (Id = @id)", "@id", id);
            // Same order as the SELECT: Facebook, Twitter, Google, with NULL read as "".
            return row == null ? null : new string[] { row["Facebook"].ToString(), row["Twitter"].ToString(), row["Google"].ToString() };
        }

        public string[] GetServiceOn(string id)
        {
            DataRow row = ReadRow("SELECT Facebook,Twitter,Google FROM [Service] WHERE (Id = @id)", "@id", id);
            if (row == null)
                return null;
            List<string> on = new List<string>();
            foreach (string service in new string[] { "Facebook", "Twitter", "Google" })
            {
                // A service counts as on when its column is non-empty, and NULL reads as "". For
                // example, Facebook 'x', Twitter NULL and Google '' give { "Facebook" }, while a
                // row with all three empty gives an empty array, not null.
                if (row[service].ToString() != "")
                    on.Add(service);
            }
            return on.ToArray();
        }

        private SqlCommand Command(string sSQL, string[] parameters)
        {
            service1.OpenConnection();
            SqlCommand cmd = new SqlCommand(sSQL, service1.conn);
            // parameters must alternate name and value, so the array needs an even length; with an
            // odd length, parameters[i + 1] throws, and Execute or ReadRow catch that. A null
            // value is bound as "" rather than DBNull, so a null argument is stored as an empty
            // string.
            for (int i = 0; i < parameters.Length; i += 2)
                cmd.Parameters.AddWithValue(parameters[i], parameters[i + 1] ?? "");
            return cmd;
        }

        // Rows written by the statement, the parameters given as name, value pairs; 0 when it fails.
        private int Execute(string sSQL, params string[] parameters)
        {
            try
            {
                // The connection is closed on both paths because service1 is shared by every call
                // on this User instance.
                int rows = Command(sSQL, parameters).ExecuteNonQuery();
                service1.CloseConnection();
                return rows;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                service1.CloseConnection();
                return 0;
            }
        }

        // First row of the query, the parameters given as name, value pairs; null when there is none.
        private DataRow ReadRow(string sSQL, params string[] parameters)
        {
            try
            {
                DataSet userDataSet = new DataSet();
                SqlDataAdapter userDataAdapter = new SqlDataAdapter(Command(sSQL, parameters));
                // Fill leaves an already open connection open, which is why CloseConnection
                // follows it here.
                userDataAdapter.Fill(userDataSet);
                service1.CloseConnection();
                // Only the first row is used, so of several matching rows, for example two
                // accounts with the same email and password, only the first returned counts.
                return userDataSet.Tables[0].Rows.Count > 0 ? userDataSet.Tables[0].Rows[0] : null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                service1.CloseConnection();
                return null;
            }
        }
    }
}
