/*
 * A message as posted to the API's message insert, serialized to JSON by property name.
 */
using System;

namespace Solmedex.Model.Tables
{
    public class Pub_Message
    {
        public long Message_ID { get; set; }
        public string Message_Body { get; set; }
        public long Message_Company_Ref { get; set; }
        public DateTime Message_Date { get; set; }
        public string Message_Subject { get; set; }
        public Guid Message_UserID { get; set; }
    }
}
