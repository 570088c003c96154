using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using BraneVex.Service;
using System.Web.Script.Serialization;

namespace BraneVex.Service.Google
{
    public class MyGoogleClass
    {
        private List<CustomObject> items_;
        public List<CustomObject> items { get { return items_; } set { items_  = value; } }

    }
    public class CustomObject
    {

        private string title_;
    
        private string published_;
 
        private CustomObject2 oggetto_;

        public string title { get { return title_; } set { title_ = value; } }
        public string published { get { return published_; } set { published_ = value; } }

        public CustomObject2 oggetto { set { oggetto_ = value; }get { return oggetto_; } }
    }
    public class CustomObject2
    {
        private CustomOggetto replies_;
        private CustomOggetto plusoners_;
        private CustomOggetto resharers_;

       public CustomOggetto replies { set { replies_ = value; }get { return replies_; } }
        public CustomOggetto plusoners { set { plusoners_ = value; }get { return plusoners_; } }
        public CustomOggetto resharers { set { resharers_ = value; }get { return resharers_; } }
    }
    public class CustomOggetto
    {
       private string  totalItems_;

       public string totalItems { get { return totalItems_; } set { totalItems_ = value; } }
    }

}
