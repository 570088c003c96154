/*
 * Computes audience-insight metrics for one user from the Post, Liker and TagPost tables. Each
 * method opens its own ServiceRest connection, runs parametrized queries, and closes the
 * connection itself. The rate methods all follow one pattern: they read a SUM and a COUNT of one
 * interaction column back from a DataSet and divide them, reporting any parse failure as 0.
 * InteractionRate and Passion first count rows to size their arrays, then fill them with
 * '+-+'-joined fields. Engagement_28 calls Engagement once for each of the last 28 days and
 * rescales the results to 0–100.
 */
using System;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Web;

namespace BraneVex
{
    /// <summary>
    /// Classe AlrilixInsight: sono presenti le funzioni che eseguono i calcoli della soluzione alrilix per l'insight del pubblico
    /// </summary>
    public class AlrilixInsight
    {
        /// <summary>
        /// Funzione per il calcolo dell'applause rate(considerando Facebook e Google)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>applause rate</returns>
        public float ApplauseRate(string id)
        {
            // Each call builds its own ServiceRest. Its conn must be opened before the command
            // runs, and it is closed as soon as Fill has copied the result into the DataSet,
            // before any parsing.
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();
            // COUNT(N_Likes) counts only posts whose N_Likes is not NULL, so the divisor matches
            // the rows that SUM adds up. With posts of 4, 6 and 5 likes, the row holds Somma 15
            // and Tot_Post 3, and the method returns 5 likes per post.
            String sql = String.Format("SELECT SUM(N_Likes) AS Somma, COUNT(N_Likes) AS Tot_Post FROM "
                    + " Post WHERE (Id_user = @id) AND ((SocialNetwork = 'Facebook') OR (SocialNetwork = 'Google'))");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            // A null id is replaced by an empty string, so the query still runs and matches only
            // rows whose Id_user is empty.
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                // When no post matches, SUM yields NULL, whose string form is empty, so
                // float.Parse throws and the catch returns 0. COUNT is 0 only when SUM is NULL, so
                // the division below is never reached with a zero divisor from this query.
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + apprate.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                // Any failure in parsing is written to the console and returned as a rate of 0,
                // which callers cannot tell apart from a real zero.
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'applause rate (considerando soltanto Facebook)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>applause rate</returns>
        public float ApplauseRateFB(string id)
        {
            // Same SUM/COUNT average of likes as ApplauseRate, but restricted to Facebook posts; a
            // user with no such posts gets 0 through the catch.
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();
            String sql = String.Format("SELECT SUM(N_Likes) AS Somma, COUNT(N_Likes) AS Tot_Post FROM "
                    + "Post WHERE (Id_user = @id) AND (SocialNetwork = 'Facebook')");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + apprate.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'applause rate (considerando soltanto Google+)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>applause rate</returns>
        public float ApplauseRateGO(string id)
        {
            // Same likes-per-post average, restricted to posts whose SocialNetwork is 'Google'.
            ServiceRest r = new ServiceRest();
            r.OpenConnection();
            DataSet tabella = new DataSet();
            String sql = String.Format("SELECT SUM(N_Likes) AS Somma, COUNT(N_Likes) AS Tot_Post FROM "
                        + "Post WHERE (Id_user = @id) AND (SocialNetwork = 'Google')");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + apprate.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'conversation rate(considerando Facebook + Google)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>conversation rate</returns>
        public float ConversationRate(string id)
        {
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();

            // Average comments per post over Facebook and Google posts: for example, 12 comments
            // across 4 posts gives 3.
            String sql = String.Format("SELECT SUM(N_Comments) AS Somma, COUNT(N_Comments) AS Tot_Post FROM "
                + " Post WHERE (Id_user = @id) AND ((SocialNetwork = 'Facebook') OR (SocialNetwork = 'Google'))");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                // A user with no matching posts produces a NULL sum, so this parse throws and the
                // method returns 0 through the catch.
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + apprate.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo della conversation rate (considerando soltanto Facebook)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>conversation rate</returns>
        public float ConversationRateFB(string id)
        {
            // Comments per post over Facebook posts only, with the same NULL-to-0 handling as
            // ConversationRate.
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();
            String sql = String.Format(
                "SELECT SUM(N_Comments) AS Somma, COUNT(N_Comments) AS Tot_Post FROM "
                + "Post WHERE (Id_user = @id) AND (SocialNetwork = 'Facebook')");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + apprate.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'conversation rate (considerando soltanto Google+)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>conversation rate</returns>
        public float ConversationRateGO(string id)
        {
            // Comments per post over Google posts only; no matching posts means a NULL sum and a
            // result of 0.
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();
            String sql = String.Format("SELECT SUM(N_Comments) AS Somma, COUNT(N_Comments) AS Tot_Post FROM "
                        + " Post WHERE (Id_user = @id) AND (SocialNetwork = 'Google')");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + apprate.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'amplification rate (considerando soltanto Twitter + Google)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>amplification rate</returns>
        public float AmplificationRate(string id)
        {
            ServiceRest r = new ServiceRest();
            r.OpenConnection();
            DataSet tabella = new DataSet();

            // Shares per post over Twitter and Google posts: for example, 9 shares across 3 posts
            // gives 3.
            String sql = String.Format("SELECT SUM(N_Shares) AS Somma, COUNT(N_Shares) AS Tot_Post FROM "
                    + " Post WHERE (Id_user = @id) AND ((SocialNetwork = 'Twitter') OR (SocialNetwork = 'Google'))");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                // Logs the sum and the count that feed the ratio, not the ratio itself.
                Debug.Print("Applause: " + app.ToString());
                Debug.Print("Applause: " + tot.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'amplification rate (considerando soltanto Twitter)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>amplification rate</returns>
        public float AmplificationRateTW(string id)
        {
            // Shares per post over Twitter posts only, returning 0 when the user has none.
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();
            String sql = String.Format("SELECT SUM(N_Shares) AS Somma, COUNT(N_Shares) AS Tot_Post FROM "
                        + " Post WHERE (Id_user = @id) AND (SocialNetwork = 'Twitter')");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + app.ToString());
                Debug.Print("Applause: " + tot.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione per il calcolo dell'amplification rate (considerando soltanto Google+)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>amplification rate</returns>
        public float AmplificationRateGO(string id)
        {
            // Shares per post over Google posts only, returning 0 when the user has none.
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();

            String sql = String.Format("SELECT SUM(N_Shares) AS Somma, COUNT(N_Shares) AS Tot_Post FROM "
                        + " Post WHERE (Id_user = @id) AND (SocialNetwork = 'Google')");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            r.CloseConnection();

            try
            {
                float app = (float.Parse((tabella.Tables[0].Rows[0]["Somma"]).ToString()));
                float tot = (float.Parse(tabella.Tables[0].Rows[0]["Tot_Post"].ToString()));
                float apprate = app / tot;
                Debug.Print("Applause: " + app.ToString());
                Debug.Print("Applause: " + tot.ToString());
                return apprate;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Funzione che restituisce il dettaglio dei post dell'utente (messaggio, data, social network, like, commenti, condivisioni e loro somma)
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>dettaglio dei post</returns>
        public String[] InteractionRate(string id)
        {
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();

            // This first query only counts the user's posts. That count fixes the length of the
            // returned array, so if parsing fails, tot_id stays 0 and the method returns an empty
            // array.
            String sql = String.Format("SELECT COUNT(Id) AS tot_id FROM "
                        + " Post WHERE (Id_user = @id)");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);

            int tot_id = 0;
            try
            {
                tot_id = int.Parse((tabella.Tables[0].Rows[0]["tot_id"]).ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            string[] note = new string[tot_id];
            Debug.Print("TOT: " + tot_id.ToString());
            DataSet n = new DataSet();

            // The second query runs on the still-open connection and fetches the rows newest
            // first. Its somma column is likes + comments + shares for each post: 5 likes, 2
            // comments and 1 share give 8.
            sql = String.Format("SELECT Message, Date, SocialNetwork,N_Likes,N_Comments,N_Shares, N_Likes + N_Comments + N_Shares AS somma FROM "
                        + " Post WHERE (Id_user = @id) ORDER BY Date DESC");
            SqlCommand nn = new SqlCommand(sql, r.conn);
            nn.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter dann = new SqlDataAdapter(nn);
            dann.Fill(n);
            r.CloseConnection();

            // The loop runs up to the earlier count rather than the second result's row count. If
            // fewer rows come back, the failed access is caught for that entry alone and its slot
            // stays null.
            for (int i = 0; i < tot_id; i++)
            {
                try
                {
                    // Fields are joined in a fixed order separated by '+-+': message, date,
                    // network, likes, comments, shares, total. Callers split on that separator.
                    note[i] = (n.Tables[0].Rows[i]["Message"]).ToString() + "+-+" + (n.Tables[0].Rows[i]["Date"]).ToString() + "+-+" + (n.Tables[0].Rows[i]["SocialNetwork"]).ToString() + "+-+" + (n.Tables[0].Rows[i]["N_Likes"]).ToString()
                        + "+-+" + (n.Tables[0].Rows[i]["N_Comments"]).ToString() + "+-+" + (n.Tables[0].Rows[i]["N_Shares"]).ToString() + "+-+" + (n.Tables[0].Rows[i]["somma"]).ToString();
                    // HTML entities are decoded on the whole joined string, after the separators
                    // have been added.
                    note[i] = HttpUtility.HtmlDecode(note[i]);
                    Debug.Print("a: " + note[i]);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return note;
        }

        /// <summary>
        /// Funzione per il calcolo dell'agagement rate
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <param name="data">giorno da calcolare, formato: d/m/yyyy</param>
        /// <returns>agagement rate</returns>
        public float Engagement(string id, string data)
        {
            // data must be day/month/year with three '/'-separated parts; fewer parts throw
            // outside any try block. The parts are reordered year-first, so 7/3/yyyy becomes
            // 'yyyy-3-7 00:00:00' and 'yyyy-3-7 23:59:59', bounding the whole day.
            char[] c = { '/' };
            string[] date = data.ToString().Split(c);
            string gg = date[0];
            string mm = date[1];
            string aa = date[2];
            string day = aa + "-" + mm + "-" + gg + " 00:00:00";
            string day2 = aa + "-" + mm + "-" + gg + " 23:59:59";

            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();

            // The fan count is the Facebook column plus the Twitter column of the user's Liker
            // row. If there is no row or the value cannot be parsed, app becomes 0 and the method
            // returns 0.
            String sql = String.Format("SELECT Facebook + Twitter AS somma FROM "
                        + " Liker WHERE (Id = @id)");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            float app;
            // -1 marks that the weighted sum has not been read yet. The catch below uses it to
            // tell a read that never completed from one that did.
            float app1 = -1;
            float apprate = 0;

            try
            {
                app = (float.Parse((tabella.Tables[0].Rows[0]["somma"]).ToString()));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                app = 0;
            }
            Debug.Print("fan: " + app);

            try
            {
                DataSet like = new DataSet();
                // Weighted interactions for the day across Facebook and Twitter posts: likes count
                // 1, comments 3, shares 2. With 10 likes, 2 comments and 4 shares, the sum is 10 +
                // 6 + 8 = 24; against 200 fans the method returns 0.12.
                sql = String.Format("SELECT SUM(N_Likes * 1 + N_Comments * 3 + N_Shares * 2) AS somma FROM "
                            + " Post WHERE (Id_user = @id) "
                            + "AND (SocialNetwork = 'Facebook' OR SocialNetwork = 'Twitter') "
                            + "AND (Date >= CONVERT(DATETIME, @day, 102)) "
                            + "AND (Date <= CONVERT(DATETIME, @day2, 102))");
                Debug.Print("fan: " + sql);
                SqlCommand com = new SqlCommand(sql, r.conn);
                com.Parameters.AddWithValue("@id", id ?? String.Empty);
                // CONVERT with style 102 turns the year-first strings built above into DATETIME
                // bounds for the day.
                com.Parameters.AddWithValue("@day", day);
                com.Parameters.AddWithValue("@day2", day2);
                SqlDataAdapter ss = new SqlDataAdapter(com);
                ss.Fill(like);
                // The connection is closed here, once both queries have run and before the sum is
                // parsed.
                r.CloseConnection();
                // A day with no Facebook or Twitter posts makes SUM NULL, so this parse throws and
                // app1 is still -1 in the catch.
                app1 = (float.Parse((like.Tables[0].Rows[0]["somma"]).ToString()));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                r.CloseConnection();
                // A value still at -1 means the read did not complete, so the day counts as zero
                // interactions instead of failing the whole call.
                if (app1 == -1)
                {
                    app1 = 0;
                }
                else
                {
                    return 0;
                }
            }
            Debug.Print("somma: " + app1);
            // With no fans (no Liker row, or a count of 0) there is nobody to engage: 0.
            apprate = app == 0 ? 0 : app1 / app;
            return apprate;
        }

        /// <summary>
        /// Funzione per il calcolo dell'agagement rate sugli ultimi 28 giorni
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>engagement dettaglio</returns>
        public String[] Engagement_28(string id)
        {
            // Builds 28 day entries, walking backwards from today: entry 0 is today and entry 27
            // is 27 days earlier. Labels are d/m/yyyy without zero padding, the form Engagement
            // splits on '/'.
            string[] days = new string[28];
            int mm = DateTime.Now.Month;
            int gg = DateTime.Now.Day;
            int aa = DateTime.Now.Year;
            int x = 0;
            // min at -1 and mas at 0 both mean "not set yet". They track the smallest and largest
            // daily engagement, which the second loop uses to rescale every day.
            float min = -1, mas = 0, val;
            float diff;
            char[] c = { 'T' };

            while (x < 28)
            {
                string dd = gg + "/" + mm + "/" + aa;
                Debug.Print("Cont: " + x);
                Debug.Print("Giorno: " + dd);

                // On the 1st the label for this pass is already built, so gg is set one past the
                // last day of the previous month and then decremented at the end of the pass; the
                // next label is that month's last day. From 1/3/aa the next label is 28/2/aa (or 29).
                if (gg == 1)
                {
                    if (mm == 1)
                    {
                        mm = 12;
                        aa--;
                    }
                    else
                    {
                        mm--;
                    }
                    gg = DateTime.DaysInMonth(aa, mm) + 1;
                }

                // Each call opens its own connection and runs two queries, so a full pass makes 28
                // connections and 56 queries.
                val = Engagement(id, dd);
                Debug.Print("val: " + val.ToString());
                // Engagement never returns -1, so every pass stores a value and
                // x advances each time.
                if (val != -1)
                {
                    if (min == -1)
                    {
                        min = val;
                        Debug.Print("min: " + min.ToString());
                    }
                    else if (min > val)
                    {
                        min = val;
                        Debug.Print("min: " + min.ToString());
                    }
                    if (mas == 0)
                    {
                        mas = val;
                        Debug.Print("mas: " + mas.ToString());
                    }
                    else if (mas < val)
                    {
                        mas = val;
                        Debug.Print("mas: " + mas.ToString());
                    }

                    // The label and the raw value are stored joined by 'T' so the second loop can
                    // split them apart again; the d/m/yyyy part never contains a 'T'.
                    days[x] = dd + "T" + val;
                    x++;
                }
                // Moves to the previous day. After the month change above, this lands on the
                // previous month's last day.
                gg--;
            }
            // Min–max scaling: with min 0.1 and max 0.5, a day at 0.3 scores (0.3 − 0.1) / 0.4 ×
            // 100 = 50.
            diff = mas - min;
            for (int i = 0; i < 28; i++)
            {
                string[] v = days[i].Split(c);
                // When every day had the same value, diff is 0, so every day scores 0 and is
                // labelled Low.
                if (diff != 0)
                {
                    // The value was written with string concatenation and is read back with
                    // float.Parse, both using the current culture, so the decimal separator
                    // matches on the round trip.
                    val = ((float.Parse(v[1]) - min) / diff) * 100;
                }
                else
                {
                    val = 0;
                }
                Debug.Print("val2: " + val.ToString());
                // Scores up to and including 50 are Low and scores above 50 are High, so the
                // example score of exactly 50 is Low. Each entry becomes 'd/m/yyyy+-+score+-+Low'
                // or '+-+High', with the score rounded to 2 decimals.
                if (val <= 50)
                {
                    days[i] = v[0] + "+-+" + Math.Round(val, 2) + "+-+Low";
                }
                else
                {
                    days[i] = v[0] + "+-+" + Math.Round(val, 2) + "+-+High";
                }
            }
            return days;
        }

        /// <summary>
        /// Funzione per il calcolo dell passion con le parole chiavi
        /// </summary>
        /// <param name="id">Id dell'utente richiedente</param>
        /// <returns>passion</returns>
        public String[] Passion(string id)
        {
            ServiceRest r = new ServiceRest();

            r.OpenConnection();
            DataSet tabella = new DataSet();

            // Counts the distinct (Tag, SocialNetwork) groups for Facebook and Twitter. TOP (100)
            // PERCENT lets the derived table carry an ORDER BY, which does not change the count.
            // If the count cannot be parsed, tot stays 0 and all four arrays below are empty.
            String sql = String.Format("SELECT COUNT(*) AS Tot FROM " +
                "(SELECT TOP (100) PERCENT Tag, SocialNetwork, COUNT(Id) AS Count " +
                "FROM TagPost WHERE (Id_user = @id) " +
                "AND (SocialNetwork = 'Facebook' OR SocialNetwork = 'Twitter') " +
                "GROUP BY Tag, SocialNetwork ORDER BY Count DESC) AS derivedtbl_1");
            SqlCommand cmd = new SqlCommand(sql, r.conn);
            cmd.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(tabella);
            int tot = 0;
            try
            {
                tot = int.Parse((tabella.Tables[0].Rows[0]["Tot"]).ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // pp holds the output strings; ta, se and co hold each group's tag, network and count
            // at the same index.
            string[] pp = new string[tot];
            string[] ta = new string[tot];
            string[] se = new string[tot];
            string[] co = new string[tot];
            DataSet n = new DataSet();

            // Same grouping as the count query, most frequent first, so index i refers to the same
            // group in every array.
            sql = String.Format("SELECT Tag, SocialNetwork, COUNT(Id) AS Count FROM "
                        + " TagPost WHERE (Id_user = @id) AND (SocialNetwork = 'Facebook' OR SocialNetwork = 'Twitter') "
                        + "GROUP BY Tag, SocialNetwork ORDER BY Count DESC");
            SqlCommand nn = new SqlCommand(sql, r.conn);
            nn.Parameters.AddWithValue("@id", id ?? String.Empty);
            SqlDataAdapter dann = new SqlDataAdapter(nn);
            dann.Fill(n);
            r.CloseConnection();
            // One try covers all three loops, so any exception stops the filling and pp is
            // returned with its remaining slots null.
            try
            {
                for (int i = 0; i < tot; i++)
                {
                    ta[i] = (n.Tables[0].Rows[i]["Tag"]).ToString();
                    se[i] = (n.Tables[0].Rows[i]["SocialNetwork"]).ToString();
                    co[i] = (n.Tables[0].Rows[i]["Count"]).ToString();
                }

                // somm is the total of all group counts and serves as the denominator for every
                // percentage.
                float somm = 0, som;
                for (int i = 0; i < tot; i++)
                {
                    somm = somm + float.Parse(co[i].ToString());
                }

                for (int i = 0; i < tot; i++)
                {
                    // Each group's share of the tagged posts: counts 6, 3 and 1 give a total of 10
                    // and percentages 60, 30 and 10. Each entry reads 'tag+-+network+-+percent'.
                    som = (float.Parse(co[i]) / somm) * 100;
                    pp[i] = ta[i] + "+-+" + se[i] + "+-+" + som;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return pp;
        }
    }
}
