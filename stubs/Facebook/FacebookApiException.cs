// Stand-in for the Facebook C# SDK and the Graph API: the errors a Graph call throws.
using System;

namespace Facebook
{
    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message) { }
    }

    public class FacebookOAuthException : FacebookApiException
    {
        public FacebookOAuthException(string message) : base(message) { }
    }
}
