/*
 * Posts a text message to the Facebook feed of the account whose stored token is read for the
 * given id, returning true on success or false after printing the error of any exception.
 */
using Facebook;
using System;
using System.Dynamic;
using BraneVex.Service;

namespace BraneVex.Facebook
{
    public partial class PostFB
    {
        #region Try cross-post
        public Boolean CrossPostingFB(string id, string message)
        {
            ServiceRest srest = new ServiceRest();
            BraneVex.Service.Services serv = new BraneVex.Service.Services();

            try
            {
                srest.OpenConnection();

                // Read Access Token
                string accessToken = serv.ReadToken(id, "Facebook");
 
                var fb = new FacebookClient(accessToken);

                // The link, picture, name, caption and description fields go out as empty strings,
                // so only the message carries content.
                dynamic messagePost = new ExpandoObject();
                messagePost.message = message;
                messagePost.link = "";
                messagePost.picture = "";
                messagePost.name = "";
                messagePost.caption = "";
                messagePost.description = "";

                // "me" makes the post land on the feed of whichever account owns the access token.
                fb.Post("me/feed", messagePost);

                srest.CloseConnection();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // With no finally block, the connection is closed separately on each path.
                srest.CloseConnection();
                return false;
            }
        }
        #endregion
    }
}
