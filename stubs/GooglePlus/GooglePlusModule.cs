// Stand-in for the Google+ API: registers the fake plus/v1 endpoint with WebRequest.
using System.Net;
using System.Web;

namespace GooglePlus
{
    /// <summary>List in Web.config system.web/httpModules; Init makes WebRequest.Create
    /// answer https://www.googleapis.com/plus/v1/... from the GooglePlusDataFile JSON file.</summary>
    public class GooglePlusModule : IHttpModule
    {
        public const string Prefix = "https://www.googleapis.com/plus/v1/";

        public void Init(HttpApplication context)
        {
            WebRequest.RegisterPrefix(Prefix, new GooglePlusRequestCreator());
        }

        public void Dispose() { }
    }

    public class GooglePlusRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(System.Uri uri) { return new GooglePlusRequest(uri); }
    }
}
