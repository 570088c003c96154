using BraneVex.Service;
using Facebook;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Web;


namespace BraneVex.Facebook
{
    public partial class PostFB
    {
        public bool MyPostsFB(string id)
        {
            //istanzio l'oggetto per poter aprire e chiudere la connessione col database
            ServiceRest s = new ServiceRest();

            //istanzio l'oggetto per poter richiamare la funzione readTOken
            Services sv = new Services();

            //riempimento dataset
            DataSet ds;
            string commandStrLC;
            SqlCommand cmdDatabaseT;
            SqlDataAdapter da;

            string lastpostFB = null;
            string lastdateFB;
            bool imported = true;


            try
            {
                //apro connessione
                s.OpenConnection();

                try
                {
                    //prendo l'ultimo post e l'ultima data
                    //riempimento dataset
                    ds = new DataSet();
                    // Rows come newest first, so row 0 is the last post already imported and marks
                    // where the walk through the feed must stop.
                    commandStrLC = string.Format("SELECT Id_user,Message,Date FROM [Post] WHERE (Id_user = @id) and (SocialNetwork = 'Facebook') ORDER BY Date DESC");
                    cmdDatabaseT = new SqlCommand(commandStrLC, s.conn);
                    cmdDatabaseT.Parameters.AddWithValue("@id", id ?? string.Empty);
                    da = new SqlDataAdapter(cmdDatabaseT);
                    da.Fill(ds);

                    // With no stored Facebook post for this user, Rows[0] throws and the catch
                    // below runs the first import instead of this incremental one.
                    lastpostFB = (ds.Tables[0].Rows[0]["Message"].ToString());


                    //prendo l'ultima data
                    lastdateFB = (ds.Tables[0].Rows[0]["Date"].ToString());


                    //dispose del database
                    da.Dispose();


                    //richiamo la funzione readToken
                    string userAccessToken = sv.ReadToken(id, "Facebook");

                    //inserisco il token in access
                    var fb = new FacebookClient(userAccessToken);


                    //prendo i dati dalla chiamata
                    dynamic myInfo = fb.Get("me");
                    string nodeFB = myInfo.id;

                    dynamic me = fb.Get("me/feed?fields=message,from,picture,comments,likes&limit=10");

                    //creo gli array da usare
                    string[] postFB = new string[10];
                    string[] timeFB = new string[10];
                    string[] pictureFB = new string[10];
                    int[] likesFB = new int[10];
                    int[] commentsFB = new int[10];

                    int p = 0;

                    char[] delimiterTFB = { 'T' };

                    char[] delimiter1FB = { '+' };

                    int flag = 0;
                    int done = 0;


                    // Pages are fetched until the stored newest post is found or there is no next
                    // page; a post matching only in message or only in date does not stop the
                    // walk.
                    while (flag == 0)
                    {

                        //cerco il post
                        for (int c = 0; c < 10; c++)
                        {
                            try
                            {
                                // Only the user's own posts with text are kept; a page with fewer
                                // than 10 items throws on the missing index, and the catch below
                                // skips that slot.
                                if ((me.data[c].message != null) && (me.data[c].from.id == nodeFB))
                                {
                                    //separo data e ora
                                    string[] splitTFB = me.data[c].created_time.ToString().Split(delimiterTFB);
                                    string dayFB = splitTFB[0];
                                    string[] split1FB = splitTFB[1].Split(delimiter1FB);
                                    string hourFB = split1FB[0];
                                    // The stored date is compared as a string, so this formatting
                                    // must stay the same as the one used when the row was written,
                                    // or the stop post is never recognised.
                                    string dateTimeFB = Convert.ToDateTime(dayFB + " " + hourFB).ToString();

                                    // The message is encoded the same way as on insert, so it can
                                    // be compared with the stored text.
                                    string messageFB = HttpUtility.HtmlEncode(me.data[c].message.ToString());

                                    //controllo se il post è già presente
                                    if ((messageFB == lastpostFB) && (dateTimeFB == lastdateFB))
                                    {
                                        // Setting c past the loop bound ends the inner for at
                                        // once, so no post older than the stored one on this page
                                        // is collected.
                                        c = 11;
                                        flag = 1;
                                        done = 1;
                                    }
                                    else
                                    {
                                        // The arrays grow when full, so no new post is lost.
                                        if (p == postFB.Length)
                                        {
                                            Array.Resize(ref postFB, p + 10);
                                            Array.Resize(ref timeFB, p + 10);
                                            Array.Resize(ref pictureFB, p + 10);
                                            Array.Resize(ref likesFB, p + 10);
                                            Array.Resize(ref commentsFB, p + 10);
                                        }

                                        //prendo il post
                                        postFB[p] = me.data[c].message.ToString();

                                        // Date and time are rebuilt without the offset, e.g.
                                        // "2015-03-01T18:30:00+0000" gives "2015-03-01 18:30:00".
                                        timeFB[p] = dayFB + " " + hourFB;

                                        //prendo i commenti (0 when the post has no comments count)
                                        commentsFB[p] = me.data[c].comments == null ? 0 : (int)me.data[c].comments.count;

                                        //prendo i mi piace
                                        try
                                        {
                                            // A post with no likes field throws here and is
                                            // counted as 0 likes.
                                            likesFB[p] = (int)me.data[c].likes.count;

                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e.Message);
                                            likesFB[p] = 0;
                                        }


                                        //converto la data
                                        DateTime dUTCFB;
                                        dUTCFB = Convert.ToDateTime(timeFB[p]);

                                        timeFB[p] = dUTCFB.ToString();

                                        Debug.Print("time: " + timeFB[p]);

                                        //cerco l'eventuale picture
                                        try
                                        {
                                            if (me.data[c].picture != null)
                                            {
                                                pictureFB[p] = me.data[c].picture.ToString();
                                            }
                                            else
                                            {
                                                pictureFB[p] = null;
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e.Message);
                                            pictureFB[p] = null;
                                        }


                                        p++;

                                    }
                                }

                            }

                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);

                            }
                        }


                        //chiedo se ci sono altro dati e se il post non è presente
                        if (done != 1)
                        {
                            //vado nella pagina successiva e mi salvo la stringa per il next
                            try
                            {
                                Debug.Print("Paging");

                                // Only the query part of the next link is kept and sent again on
                                // the user's own feed node; a missing next link ends the walk
                                // through the catch.
                                string stringpaging = me.paging.next.ToString();
                                char[] delimiter = { '?' };
                                String[] split = stringpaging.Split(delimiter);

                                //memorizzo i nuovi me
                                me = fb.Get(nodeFB + "/feed?" + split[1]);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                                flag = 1;
                                Debug.Print("Catch Paging");
                            }
                        }
                    }//fine ciclo while di ricerca del post


                    //scrivo su database
                    for (int k = 0; k < p; k++)
                    {
                        //dichiaro la stringa
                        string commandItemStrF = "INSERT INTO [Post](Id_user,Message,Date,Picture,SocialNetwork,N_Likes,N_Comments,N_Shares) values(@id,@message,@date,@picture,@socialNetwork,@likes,@comments,@shares)";
                        Debug.Print(commandItemStrF);

                        SqlCommand cmdDatabaseItemF = new SqlCommand(commandItemStrF, s.conn);
                        // The null checks turn a missing value into an empty string, so no
                        // parameter is sent without a value.
                        cmdDatabaseItemF.Parameters.AddWithValue("@id", id ?? string.Empty);
                        cmdDatabaseItemF.Parameters.AddWithValue("@message", HttpUtility.HtmlEncode(postFB[k]) ?? string.Empty);
                        cmdDatabaseItemF.Parameters.AddWithValue("@date", timeFB[k] ?? string.Empty);
                        cmdDatabaseItemF.Parameters.AddWithValue("@picture", pictureFB[k] ?? string.Empty);
                        cmdDatabaseItemF.Parameters.AddWithValue("@socialNetwork", "Facebook");
                        cmdDatabaseItemF.Parameters.AddWithValue("@likes", likesFB[k]);
                        cmdDatabaseItemF.Parameters.AddWithValue("@comments", commentsFB[k]);
                        // Shares are not read from the feed and are always stored as 0.
                        cmdDatabaseItemF.Parameters.AddWithValue("@shares", 0);
                        cmdDatabaseItemF.ExecuteNonQuery();
                    }

                } //fine try

                catch (Exception e)
                {
                    // Only an empty table starts the first import; any other failure in the
                    // incremental import is reported, so stored posts are not inserted twice.
                    Console.WriteLine(e.Message);
                    Debug.Print("Chiamo FB prime");
                    //chiamo la funzione perché sono alla prima iterazione
                    imported = lastpostFB == null && MyPostsPrimeFB(id);

                }


                //chiudo connessione
                s.CloseConnection();


                // False when the import failed.
                return imported;


            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
                Debug.Print("Errore in FB");

                //chiudo connessione
                s.CloseConnection();
                // False when opening the connection or the code after the inner try fails.
                return false;
            }
        }

    }
}
