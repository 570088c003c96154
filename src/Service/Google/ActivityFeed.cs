/*
 * Property-only classes that nest an activity list: a feed holds Activity items, each item holds
 * one ActivityObject, and that object holds three ActivityCount values for replies, plusoners and
 * resharers.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using BraneVex.Service;
using System.Web.Script.Serialization;

namespace BraneVex.Service.Google
{
    public class ActivityFeed
    {
        private List<Activity> items_;
        public List<Activity> items { get { return items_; } set { items_  = value; } }

    }
    public class Activity
    {

        private string title_;
    
        private string published_;
 
        private ActivityObject oggetto_;

        public string title { get { return title_; } set { title_ = value; } }
        /// <summary>
        /// published stays the text it arrived as, so any date comparison needs parsing first.
        /// </summary>
        public string published { get { return published_; } set { published_ = value; } }

        public ActivityObject oggetto { set { oggetto_ = value; }get { return oggetto_; } }
    }
    public class ActivityObject
    {
        private ActivityCount replies_;
        private ActivityCount plusoners_;
        private ActivityCount resharers_;

       public ActivityCount replies { set { replies_ = value; }get { return replies_; } }
        public ActivityCount plusoners { set { plusoners_ = value; }get { return plusoners_; } }
        public ActivityCount resharers { set { resharers_ = value; }get { return resharers_; } }
    }
    public class ActivityCount
    {
       /// <summary>
       /// The count is text, and every reference in these classes stays null until set, so a reader
       /// must check each level before parsing totalItems as a number.
       /// </summary>
       private string  totalItems_;

       public string totalItems { get { return totalItems_; } set { totalItems_ = value; } }
    }

}
