/*
 * Declares the service's web interface as a WCF contract in which every operation is an HTTP GET
 * that takes its arguments from the query string and writes its result as JSON. No UriTemplate is
 * given, so under WCF's web HTTP behavior each operation is reached at its own name below the
 * endpoint address, for example UpdateLogo?id=7&img=abc. The query keys must match the parameter
 * names exactly, access_token included. Results come in three shapes: JSON true or false, a JSON
 * number for the float operations, or a JSON string or array of strings.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BraneVex
{
    [ServiceContract]
    public interface IServiceRest
    {
        /// <summary>
        /// Every parameter in this contract is a string, so WCF never rejects a call for a badly
        /// formed number, and a key left out of the query string arrives as null.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool UpdatePostsDB(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool RegisterCompany(string email, string password, string logo, string name, string description);

        /// <summary>
        /// The answer is a JSON string rather than a number; User.LoginCompany, which has the same
        /// signature, gives "0" when no account matches.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string LoginCompany(string email, string password);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool InsertToken(string id, string access_token, string service, string url);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] GetPublicPage(string id, string service);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool InsertTokenPage(string id, string access_token, string service);

        /// <summary>
        /// If the implementation returns null, as User.GetDataUser does when no row is found, the
        /// response body is the JSON literal null rather than an empty array.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] GetDataUser(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] GetServiceOn(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] GetAvatarUser(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool UpdateLogo(string id, string img);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool DeleteToken(string id, string service);

        /// <summary>
        /// The offsets are declared as strings, so they reach the implementation as whatever text
        /// the caller sent; any conversion to numbers or range check has to be done there.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] GetMyPosts(string id, string where, string start_offset, string end_offset);

        /// <summary>
        /// GetMyTags takes the same four arguments as GetMyPosts, with the same string offsets.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] GetMyTags(string id, string where, string start_offset, string end_offset);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool UpdateMyPostsFB(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool MyPostsFB(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool UpdateMyPostTW(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool MyPostsTW(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool UpdateMyPostGo(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool MyPostsGO(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool MyTagsFB(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool MyTagsTW(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool CrossPostingTW(string id, string message);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool CrossPostingFB(string id, string message);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool DeletePost(string id, string service);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool N_Liker(string id, string service);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float ApplauseRate(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float ApplauseRateFB(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float ApplauseRateGO(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float ConversationRate(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float ConversationRateFB(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float ConversationRateGO(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float AmplificationRate(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float AmplificationRateTW(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        float AmplificationRateGO(string id);

        /// <summary>
        /// Unlike the float operations above, InteractionRate, Engagement_28 and Passion answer
        /// with arrays of strings, so any numbers in them reach the client as JSON text, not JSON
        /// numbers.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] InteractionRate(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] Engagement_28(string id);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string[] Passion(string id);
    }
}
