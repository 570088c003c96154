using System;
using Twitterizer;
using System.Security.Cryptography;
//per aggiornare il DB del server
using System.Data.SqlClient;
using System.Data;
using System.Web.Script.Serialization;
using System.Web;

using Facebook;
using BraneVex.Service;

namespace BraneVex.Twitter
{
    /// <summary>
    /// Syncs the user's timeline and mentions into the Post and TagPost tables, and posts on the
    /// user's behalf. Every method reads the token pair from storage as
    /// "accessToken;accessTokenSecret". A value without ';' makes str_tk[1] throw, and that lands
    /// in the method's catch.
    /// </summary>
    public class PostTW
    {
        //Utilizzo dell'api  https://github.com/Twitterizer/Twitterizer
        //Link della descrizione di tutti i campi https://dev.twitter.com/rest/reference/get/statuses/user_timeline

         //UpdateMyPostTW
        //Ritorna vero se il metodo è andato a buon fine
        //Riceve come parametro l'idutente dal db esterno
        //La funzione prende tutti i post pubblicati dall'utente in "questo mese" per verificare se il numero di post del server e' diverso da quelli di twitter in tal caso la funzione aggiornerà i valori nel db del server
        public bool UpdateMyPostTW(string id)
        {
            ServiceRest sv = new ServiceRest();
            BraneVex.Service.Services check = new Services();
            try
            {
                //Apre la connessione con il DB remoto
                sv.OpenConnection();
                //variabili utili
                //str_tk array di chiavi che contiene access token nel campo 0, access token secret nel campo 1
                char[] stringSeparatorsTk = { ';' };          
                var str_tk = check.ReadToken(id, "Twitter").Split(stringSeparatorsTk);//array di chiavi
                string AccessToken_tw=str_tk[0];//access token di twitter
                string AccessTokenSecret_tw = str_tk[1];//access token secret di twitter
                var tokens = new OAuthTokens();//crea variabile che contiene le chiavi di sicurezza
                //twitter.ConsumerKey
                tokens.ConsumerKey = "inserire";
                //twitter.ConsumerSecret
                tokens.ConsumerSecret = "inserire";
                //twitter.AccessToken
                tokens.AccessToken = AccessToken_tw;
                //twitter.AccessTokenSecret
                tokens.AccessTokenSecret = AccessTokenSecret_tw;
                var status = TwitterTimeline.UserTimeline(tokens);
                //separatori stringe
                char[] space = { ' ' };
                char[] slash = { '/' };
                char[] dot = { '.' };
                //Variabili che mi identificano il mese e il giorno
                int month = DateTime.Now.AddMonths(-1).Month;
                int day = DateTime.Now.Day;
                //scorro i tweet
                foreach (var tweets in status.ResponseObject)
                {
                    if (tweets.Text != null)
                    {
                        string message = tweets.Text.ToString();
                        // CreatedDate is rendered explicitly as "day/month/year hour.minute.second",
                        // with one space between date and time, whatever the current culture.
                        string[] tms = tweets.CreatedDate.ToString("dd/MM/yyyy HH.mm.ss", System.Globalization.CultureInfo.InvariantCulture).Split(space);
                        string[] date = tms[0].Split(slash);
                        string day_ = date[0];
                        string month_ = date[1];
                        string year_ = date[2];
                        string[] tms_ = tms[1].Split(dot);
                        string hour_ = tms_[0];
                        string minute_ = tms_[1];
                        string second_ = tms_[2];
                        // The parts are reassembled as "year-month-day hour:minute:second" so
                        // Convert.ToDateTime can parse them regardless of the day/month order. For
                        // example 05/03/2015 14.07.09 becomes "2015-03-05 14:07:09".
                        string date02 = year_ + "-" + month_ + "-" + day_ + " " + hour_ + ":" + minute_ + ":" + second_;
                        // The stored Date is this ISO 8601 string, and the SELECT below matches on
                        // it exactly. Any change to this formatting breaks the lookup of posts
                        // that are already stored.
                        date02 = DateTimeConvertor.ToIso8601FormattedDateTime(Convert.ToDateTime(date02));
                        string n_sherers= tweets.RetweetCount.ToString();
                        //questo if modifica chiama la funzione che aggiorna solo il numero di condivisioni del post esistente
                        if ((int.Parse(day_) <= day && int.Parse(month_)==DateTime.Now.Month)||(int.Parse(day_) >= day && int.Parse(month_) == month))
                        {
                            DataSet sele = new DataSet();
                            string seleq = "SELECT Id FROM [Post] WHERE (Id_user = @Id_user) and (Message = @Message) and (Date = @Date) and (SocialNetwork = 'Twitter')";
                            System.Diagnostics.Debug.Print("Mese: "+month_+ " Giorno" + day_);
                            SqlCommand cmd1 = new SqlCommand(seleq, sv.conn);
                            cmd1.Parameters.AddWithValue("@Id_user", id);
                            // The message is HTML-encoded on insert, so the lookup must encode the
                            // same way or no row will match.
                            cmd1.Parameters.AddWithValue("@Message", HttpUtility.HtmlEncode(message));
                            cmd1.Parameters.AddWithValue("@Date", date02);
                            SqlDataAdapter da = new SqlDataAdapter(cmd1);
                            da.Fill(sele);
                            try
                            {
                                // Rows[0] throws when the tweet is not stored yet. The inner catch
                                // swallows that, so only posts that already exist get their share
                                // count updated.
                                string send = sele.Tables[0].Rows[0]["Id"].ToString();
                                da.Dispose();
                                string sql = "UPDATE [Post] SET N_Shares=@N_Shares WHERE (Id = @Id) ";
                                SqlCommand cmd = new SqlCommand(sql, sv.conn);
                                cmd.Parameters.AddWithValue("@N_Shares", n_sherers);
                                cmd.Parameters.AddWithValue("@Id", send);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
                sv.CloseConnection();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                sv.CloseConnection();
                return false;
            }
        }
        //MyPostsTWPrime
        //Ritorna vero se il metodo è andato a buon fine
        //Riceve come parametro l'idutente dal db esterno
        //il metodo aggiunge un numero di post non superiore a 20 di prova
        private bool MyPostsTWPrime(string id)
        {
            ServiceRest sv = new ServiceRest();
            BraneVex.Service.Services check = new Services();
            try
            {
                //Apre la connessione con il DB remoto
                sv.OpenConnection();
                //variabili utili
                //str_tk array di chiavi che contiene access token nel campo 0, access token secret nel campo 1
                char[] stringSeparatorsTk = { ';' };          
                var str_tk = check.ReadToken(id, "Twitter").Split(stringSeparatorsTk);//array di chiavi
                string AccessToken_tw = str_tk[0];//access token di twitter
                string AccessTokenSecret_tw = str_tk[1];//access token secret di twitter
                string[] Text = new string[20];//array di stringhe contiene i messaggi pubblicati dall'utente (max 20)
                string[] CreatedTime = new string[20];//array di stringhe contiene i timestamop associati ai messaggi
                string[] n_sherers = new string[20];//numero di condivisioni
                var tokens = new OAuthTokens();//crea variabile che contiene le chiavi di sicurezza
                int count = 0;
                int uploaded = 0;
                //twitter.ConsumerKey
                tokens.ConsumerKey = "inserire";
                //twitter.ConsumerSecret
                tokens.ConsumerSecret = "inserire";
                //twitter.AccessToken
                tokens.AccessToken = AccessToken_tw;
                //twitter.AccessTokenSecret
                tokens.AccessTokenSecret = AccessTokenSecret_tw;
                // UserTimeline returns at most 20 statuses in this setup, and the 20-slot arrays
                // rely on that. A larger page would overflow them with IndexOutOfRange.
                var status = TwitterTimeline.UserTimeline(tokens);
                //separatori stringe
                char[] space = { ' ' };
                char[] slash = { '/' };
                char[] dot = { '.' };
                //scorro i tweet
                foreach (var tweets in status.ResponseObject)
                {
                    if (tweets.Text != null)
                    {
                        //salvo il testo contenuto nell tweets fino ad un massimo di 20 messaggi
                        Text[count] = tweets.Text.ToString();

                        string[] tms = tweets.CreatedDate.ToString("dd/MM/yyyy HH.mm.ss", System.Globalization.CultureInfo.InvariantCulture).Split(space);

                        string[] date = tms[0].Split(slash);
                        string day = date[0];
                        string month = date[1];
                        string year = date[2];

                        string[] tms_ = tms[1].Split(dot);
                        string hour = tms_[0];
                        string minute = tms_[1];
                        string second = tms_[2];

                        CreatedTime[count] = year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
                        CreatedTime[count] = DateTimeConvertor.ToIso8601FormattedDateTime(Convert.ToDateTime(CreatedTime[count]));
                        n_sherers[count] = tweets.RetweetCount.ToString();
                        count++;
                        uploaded++;
                    }
                }
                //eseguo le insert nel log del db
                for (int i = uploaded - 1; i >= 0; i--)
                {
                    if (Text[i] != null)
                    {
                        //salvo nella tabella Post le stringhe
                        string send = "INSERT INTO [Post](Id_user,Message,Date,SocialNetwork,N_Likes,N_Comments,N_Shares) values(@Id_user,@Message,@Date,@SocialNetwork,@N_Likes,@N_Comments,@N_Shares)";
                        SqlCommand cmd = new SqlCommand(send, sv.conn);
                        cmd.Parameters.AddWithValue("@Id_user", id);
                        cmd.Parameters.AddWithValue("@Message", HttpUtility.HtmlEncode(Text[i]));
                        cmd.Parameters.AddWithValue("@Date", CreatedTime[i]);
                        cmd.Parameters.AddWithValue("@SocialNetwork", "Twitter");
                        cmd.Parameters.AddWithValue("@N_Likes", 0);
                        cmd.Parameters.AddWithValue("@N_Comments", 0);
                        cmd.Parameters.AddWithValue("@N_Shares", int.Parse(n_sherers[i]));
                        cmd.ExecuteNonQuery();
                    }
                }
                sv.CloseConnection();
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore TW prime");
                sv.CloseConnection();
                return false;
            }
        }
        //MyPostsTW
        //Ritorna vero se il metodo è andato a buon fine
        //Riceve come parametro l'idutente dal db esterno
        //il metodo aggiunge i post pubblicati su ttr che non si trovano nel DB del server 
        public bool MyPostsTW(string id)
        {
            ServiceRest sv = new ServiceRest();
            BraneVex.Service.Services check = new Services();
            try
            {
                //Apre la connessione con il DB remoto
                sv.OpenConnection();
                string log = null;
                bool imported = true;
                try
                {
                    //inizio il metodo
                    //identifico l'ultimo post inserito nel server cosi da confrontarlo con i post aggiunti nel json
                    DataSet select = new DataSet();
                    string seleq_ = "SELECT Id_user,Message,Date FROM [Post] WHERE (Id_user = @Id_user) and (SocialNetwork = 'Twitter') ORDER BY Id DESC";
                    SqlCommand cmd1_ = new SqlCommand(seleq_, sv.conn);
                    cmd1_.Parameters.AddWithValue("@Id_user", id);
                    SqlDataAdapter da_ = new SqlDataAdapter(cmd1_);
                    da_.Fill(select);
                    // The row with the highest Id is taken as the newest stored tweet. With no
                    // rows, Rows[0] throws, and the catch below falls back to MyPostsTWPrime for
                    // the first load; after any other failure it reports false.
                    log = select.Tables[0].Rows[0]["Message"].ToString();
                    string log_tms = select.Tables[0].Rows[0]["Date"].ToString();
                    da_.Dispose();
                    //variabili utili
                    //str_tk array di chiavi che contiene access token nel campo 0, access token secret nel campo 1
                    char[] stringSeparatorsTk = { ';' };          
                    var str_tk = check.ReadToken(id, "Twitter").Split(stringSeparatorsTk);//array di chiavi
                    string AccessToken_tw = str_tk[0];//access token di twitter
                    string AccessTokenSecret_tw = str_tk[1];//access token secret di twitter
                    string[] Text = new string[20];//array di stringhe contiene i messaggi pubblicati dall'utente (max 20)
                    string[] CreatedTime = new string[20];//array di stringhe contiene i timestamop associati ai messaggi
                    string[] n_sherers = new string[20];//numero di condvisioni
                    var tokens = new OAuthTokens();//crea variabile che contiene le chiavi di sicurezza
                    int count = 0;
                    int uploaded = 0;

                    //separatori stringe
                    char[] space = { ' ' };
                    char[] slash = { '/' };
                    char[] dot = { '.' };
                    //twitter.ConsumerKey
                    tokens.ConsumerKey = "inserire";
                    //twitter.ConsumerSecret
                    tokens.ConsumerSecret = "inserire";
                    //twitter.AccessToken
                    tokens.AccessToken = AccessToken_tw;
                    //twitter.AccessTokenSecret
                    tokens.AccessTokenSecret = AccessTokenSecret_tw;
                    //primo controllo
                    var status = TwitterTimeline.UserTimeline(tokens);
                    //secondo controllo
                    var mention = TwitterTimeline.Mentions(tokens);
                    //scorro i tweet
                    foreach (var tweets in status.ResponseObject)
                    {
                        if (tweets.Text != null)
                        {
                            //salvo il testo contenuto nell tweets fino ad un massimo di 20 messaggi
                            Text[count] = tweets.Text.ToString();

                            string[] tms = tweets.CreatedDate.ToString("dd/MM/yyyy HH.mm.ss", System.Globalization.CultureInfo.InvariantCulture).Split(space);

                            string[] date = tms[0].Split(slash);
                            string day = date[0];
                            string month = date[1];
                            string year = date[2];

                            string[] tms_ = tms[1].Split(dot);
                            string hour = tms_[0];
                            string minute = tms_[1];
                            string second = tms_[2];

                            CreatedTime[count] = year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
                            CreatedTime[count] = DateTimeConvertor.ToIso8601FormattedDateTime(Convert.ToDateTime(CreatedTime[count]));
                            n_sherers[count] = tweets.RetweetCount.ToString();
                            count++;
                            uploaded++;
                        }
                    }
                    //eseguo le insert nel log del db
                    // Tweets are scanned newest first until one matches the last stored
                    // message or date. Everything before that match is new. The && means a
                    // tweet is treated as already stored when either its text or its timestamp
                    // equals the stored one.
                    int stored = 0;
                    while (stored < uploaded && HttpUtility.HtmlEncode(Text[stored]) != log && CreatedTime[stored] != log_tms)
                        stored++;
                    // The new tweets are inserted oldest first, as in MyPostsTWPrime, so the
                    // highest Id marks the newest stored tweet.
                    for (int i = stored - 1; i >= 0; i--)
                    {
                        //salvo nella tabella Post le stringhe
                        string send = "INSERT INTO [Post](Id_user,Message,Date,SocialNetwork,N_Likes,N_Comments,N_Shares) values(@Id_user,@Message,@Date,@SocialNetwork,@N_Likes,@N_Comments,@N_Shares)";
                        SqlCommand cmd = new SqlCommand(send, sv.conn);
                        cmd.Parameters.AddWithValue("@Id_user", id);
                        cmd.Parameters.AddWithValue("@Message", HttpUtility.HtmlEncode(Text[i]));
                        cmd.Parameters.AddWithValue("@Date", CreatedTime[i]);
                        cmd.Parameters.AddWithValue("@SocialNetwork", "Twitter");
                        cmd.Parameters.AddWithValue("@N_Likes", 0);
                        cmd.Parameters.AddWithValue("@N_Comments", 0);
                        cmd.Parameters.AddWithValue("@N_Shares", int.Parse(n_sherers[i]));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    System.Diagnostics.Debug.Print("Chiamo TW prime");
                    // This is the first-time load, only when no tweet is stored yet, so stored
                    // tweets are not inserted twice. MyPostsTWPrime opens its own connection.
                    imported = log == null && MyPostsTWPrime(id);
                }
                //chiudo la connessione
                sv.CloseConnection();
                return imported;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore TW");
                sv.CloseConnection();
                return false;
            }
        }

         //MyTagsTWPrime
        //Ritorna vero se il metodo è andato a buon fine
        //Riceve come parametro l'idutente dal db esterno
        //il metodo aggiunge un numero di post non superiore a 20 di prova
        //Il metodo aggiunge i tag del messaggio aggiunge anche il nick dell'utente e la foto del profilo
        private bool MyTagsTWPrime(string id)
        {
            ServiceRest sv = new ServiceRest();
            BraneVex.Service.Services check = new Services();
            try
            {
                //Apre la connessione con il DB remoto
                sv.OpenConnection();
                //variabili utili
                //str_tk array di chiavi che contiene access token nel campo 0, access token secret nel campo 1
                char[] stringSeparatorsTk = { ';' };
                var str_tk = check.ReadToken(id, "Twitter").Split(stringSeparatorsTk);//array di chiavi
                string AccessToken_tw = str_tk[0];//access token di twitter
                string AccessTokenSecret_tw = str_tk[1];//access token secret di twitter
                string[] nickname = new string[20];//array di stringa contiene i nickname dell'utente
                string[] img_profile = new string[20];//array di stringa contiene l'indirizzo delle foto dei tag
                string[] Text = new string[20];//array di stringhe contiene i messaggi pubblicati dall'utente (max 20)
                string[] CreatedTime = new string[20];//array di stringhe contiene i timestamop associati ai messaggi
                var tokens = new OAuthTokens();//crea variabile che contiene le chiavi di sicurezza
                int count = 0;
                int uploaded = 0;
                //twitter.ConsumerKey
                tokens.ConsumerKey = "inserire";
                //twitter.ConsumerSecret
                tokens.ConsumerSecret = "inserire";
                //twitter.AccessToken
                tokens.AccessToken = AccessToken_tw;
                //twitter.AccessTokenSecret
                tokens.AccessTokenSecret = AccessTokenSecret_tw;
                //scorro il json
                var mention = TwitterTimeline.Mentions(tokens);

                //separatori stringe
                char[] space = { ' ' };
                char[] slash = { '/' };
                char[] dot = { '.' };

                //aggiungo il primo massimo 20 messaggi che contengono i tag
                foreach (var mentions in mention.ResponseObject)
                {
                    // Mentions whose text is null are skipped, so count can stay below the number
                    // of statuses returned.
                    if (mentions.Text != null)
                    {
                        //dati del utente
                        nickname[count]=mentions.User.ScreenName.ToString();
                        // The author's screen name and avatar location are stored with each
                        // mention, in Tag and Img_Tag.
                        img_profile[count]=mentions.User.ProfileImageLocation.ToString();
                        //dati del messaggio
                        Text[count]=mentions.Text.ToString();
                        string[] tms = mentions.CreatedDate.ToString("dd/MM/yyyy HH.mm.ss", System.Globalization.CultureInfo.InvariantCulture).Split(space);
                        string[] date = tms[0].Split(slash);
                        string day = date[0];
                        string month = date[1];
                        string year = date[2];
                        string[] tms_ = tms[1].Split(dot);
                        string hour = tms_[0];
                        string minute = tms_[1];
                        string second = tms_[2];

                        CreatedTime[count] = year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
                        CreatedTime[count] = DateTimeConvertor.ToIso8601FormattedDateTime(Convert.ToDateTime(CreatedTime[count]));
                        count++;
                        uploaded++;
                    }
                }
                // This works like MyPostsTWPrime: the oldest mention is inserted first, so the
                // highest Id in TagPost marks the newest one.
                for (int i = uploaded-1; i >=0; i--)
                {
                    if (Text[i] != null)
                    {
                        //salvo nella tabella TagPost le stringhe
                        string send = "INSERT INTO [TagPost](Id_user,Tag,Message,Date,SocialNetwork,Img_Tag) values(@Id_user,@Tag,@Message,@Date,@SocialNetwork,@Img_Tag)";
                        System.Diagnostics.Debug.Print("sql: "+send);
                        SqlCommand cmd = new SqlCommand(send, sv.conn);
                        cmd.Parameters.AddWithValue("@Id_user", id);
                        cmd.Parameters.AddWithValue("@Tag", nickname[i]);
                        cmd.Parameters.AddWithValue("@Message", HttpUtility.HtmlEncode(Text[i]));
                        cmd.Parameters.AddWithValue("@Date", CreatedTime[i]);
                        cmd.Parameters.AddWithValue("@SocialNetwork", "Twitter");
                        cmd.Parameters.AddWithValue("@Img_Tag", img_profile[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
                sv.CloseConnection();
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore TW prime");
                sv.CloseConnection();
                return false;
            }
        }
        //MyTagsTW
        //Ritorna vero se il metodo è andato a buon fine
        //Riceve come parametro l'idutente dal db esterno
        //il metodo aggiunge i tag pubblicati che non si trovano nel DB del server 
        //Il metodo aggiunge i tag del messaggio aggiunge anche il nick dell'utente e la foto del profilo
        public bool MyTagsTW(string id)
        {
            ServiceRest sv = new ServiceRest();
            BraneVex.Service.Services check = new Services();
            try
            {
                //Apre la connessione con il DB remoto
                sv.OpenConnection();
                string log = null;
                bool imported = true;
                try
                {
                    //inizio il metodo
                    //identifico l'ultimo post inserito nel server cosi da confrontarlo con i post aggiunti nel json
                    DataSet select = new DataSet();
                    // The newest stored mention for this user is the reference point. An empty
                    // table throws at Rows[0], which triggers the MyTagsTWPrime fallback; after any
                    // other failure the method reports false.
                    string seleq_ = "SELECT Id_user,Message,Date FROM [TagPost] WHERE (Id_user = @Id_user) and (SocialNetwork = 'Twitter') ORDER BY Id DESC";
                    SqlCommand cmd1_ = new SqlCommand(seleq_, sv.conn);
                    cmd1_.Parameters.AddWithValue("@Id_user", id);
                    SqlDataAdapter da_ = new SqlDataAdapter(cmd1_);
                    da_.Fill(select);
                    log = select.Tables[0].Rows[0]["Message"].ToString();
                    string log_tms = select.Tables[0].Rows[0]["Date"].ToString();
                    da_.Dispose();
                    //variabili utili
                    //str_tk array di chiavi che contiene access token nel campo 0, access token secret nel campo 1
                    char[] stringSeparatorsTk = { ';' };
                    var str_tk = check.ReadToken(id, "Twitter").Split(stringSeparatorsTk);//array di chiavi
                    string AccessToken_tw = str_tk[0];//access token di twitter
                    string AccessTokenSecret_tw = str_tk[1];//access token secret di twitter
                    string[] nickname = new string[20];//array di stringa contiene i nickname dell'utente
                    string[] img_profile = new string[20];//array di stringa contiene l'indirizzo delle foto dei tag
                    string[] Text = new string[20];//array di stringhe contiene i messaggi pubblicati dall'utente (max 20)
                    string[] CreatedTime = new string[20];//array di stringhe contiene i timestamop associati ai messaggi
                    var tokens = new OAuthTokens();//crea variabile che contiene le chiavi di sicurezza
                    int count = 0;
                    int uploaded = 0;

                    //separatori stringe
                    char[] space = { ' ' };
                    char[] slash = { '/' };
                    char[] dot = { '.' };
                    //twitter.ConsumerKey
                    tokens.ConsumerKey = "inserire";
                    //twitter.ConsumerSecret
                    tokens.ConsumerSecret = "inserire";
                    //twitter.AccessToken
                    tokens.AccessToken = AccessToken_tw;
                    //twitter.AccessTokenSecret
                    tokens.AccessTokenSecret = AccessTokenSecret_tw;
                    //scorro il json
                    var mention = TwitterTimeline.Mentions(tokens);
                    //scorro il post
                    foreach (var mentions in mention.ResponseObject)
                    {
                        if (mentions.Text != null)
                        {
                            //dati del utente
                            nickname[count]=mentions.User.ScreenName.ToString();
                            img_profile[count]=mentions.User.ProfileImageLocation.ToString();
                            //dati del messaggio
                            Text[count]=mentions.Text.ToString();
                            string[] tms = mentions.CreatedDate.ToString("dd/MM/yyyy HH.mm.ss", System.Globalization.CultureInfo.InvariantCulture).Split(space);
                            string[] date = tms[0].Split(slash);
                            string day = date[0];
                            string month = date[1];
                            string year = date[2];
                            string[] tms_ = tms[1].Split(dot);
                            string hour = tms_[0];
                            string minute = tms_[1];
                            string second = tms_[2];

                            CreatedTime[count] = year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
                            CreatedTime[count] = DateTimeConvertor.ToIso8601FormattedDateTime(Convert.ToDateTime(CreatedTime[count]));
                            count++;
                            uploaded++;
                        }
                    }

                    //eseguo le insert nel log del db
                    // This stops at the first mention whose encoded text or ISO date equals
                    // the newest stored row. The rule is the same as in MyPostsTW.
                    int stored = 0;
                    while (stored < uploaded && HttpUtility.HtmlEncode(Text[stored]) != log && CreatedTime[stored] != log_tms)
                        stored++;
                    // The new mentions are inserted oldest first, as in MyTagsTWPrime.
                    for (int i = stored - 1; i >= 0; i--)
                    {
                        //salvo nella tabella TagPost le stringhe
                        string send = "INSERT INTO [TagPost](Id_user,Tag,Message,Date,SocialNetwork,Img_Tag) values(@Id_user,@Tag,@Message,@Date,@SocialNetwork,@Img_Tag)";
                        SqlCommand cmd = new SqlCommand(send, sv.conn);
                        cmd.Parameters.AddWithValue("@Id_user", id);
                        cmd.Parameters.AddWithValue("@Tag", nickname[i]);
                        cmd.Parameters.AddWithValue("@Message", HttpUtility.HtmlEncode(Text[i]));
                        cmd.Parameters.AddWithValue("@Date", CreatedTime[i]);
                        cmd.Parameters.AddWithValue("@SocialNetwork", "Twitter");
                        cmd.Parameters.AddWithValue("@Img_Tag", img_profile[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    System.Diagnostics.Debug.Print("Chiamo TW prime");
                    imported = log == null && MyTagsTWPrime(id);
                }
                //chiudo la connessione
                sv.CloseConnection();
                return imported;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore TW");
                sv.CloseConnection();
                return false;
            }
        }

        /// <summary>
        /// Publishes message as a status with the user's stored tokens. It returns true only when
        /// the request result is Success. The database connection is opened but never used for the
        /// post itself.
        /// </summary>
        public bool CrossPostingTW(string id,string message)
        {
            ServiceRest sv = new ServiceRest();
            BraneVex.Service.Services check = new Services();
            try
            {
                //Apre la connessione con il DB remoto
                sv.OpenConnection();
                try
                {
                    //variabili utili
                    //str_tk array di chiavi che contiene access token nel campo 0, access token secret nel campo 1
                    char[] stringSeparatorsTk = { ';' };          
                    var str_tk = check.ReadToken(id, "Twitter").Split(stringSeparatorsTk);//array di chiavi
                    string AccessToken_tw = str_tk[0];//access token di twitter
                    string AccessTokenSecret_tw = str_tk[1];//access token secret di twitter
                    var tokens = new OAuthTokens();//crea variabile che contiene le chiavi di sicurezza
                    //twitter.ConsumerKey
                    tokens.ConsumerKey = "inserire";
                    //twitter.ConsumerSecret
                    tokens.ConsumerSecret = "inserire";
                    //twitter.AccessToken
                    tokens.AccessToken = AccessToken_tw;
                    //twitter.AccessTokenSecret
                    tokens.AccessTokenSecret = AccessTokenSecret_tw;
                    // Any length or duplicate-status limits are enforced by the remote service,
                    // and they come back here as a non-Success result rather than as an exception.
                    var tweetResponse = TwitterStatus.Update(tokens, message);
                    sv.CloseConnection();
                    if (tweetResponse.Result==RequestResult.Success)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Diagnostics.Debug.Print("Errore nel cross posting di TW");
                    sv.CloseConnection();
                    // If posting throws, the mentions are synced into TagPost, and the method
                    // still returns false.
                    MyTagsTW(id);
                    return false;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Diagnostics.Debug.Print("Errore TW");
                sv.CloseConnection();
                return false;
            }
        }
    }
}
