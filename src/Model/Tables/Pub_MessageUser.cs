using System;

namespace Solmedex.Model.Tables
{
    /// <summary>
    /// One message in one user's folder; the Message_* columns come from the message itself when
    /// the inbox is read.
    /// </summary>
    public class Pub_MessageUser
    {
        public long MessageUser_Company_Ref { get; set; }
        public int MessageUser_Folder { get; set; }
        public bool MessageUser_IsRead { get; set; }
        public long MessageUser_Message_Ref { get; set; }
        public Guid? MessageUser_UserID { get; set; }
        public long? MessageUser_ReplyTo { get; set; }
        public string Message_Subject { get; set; }
        public string Message_Body { get; set; }
        public Guid? Message_UserID { get; set; }
        public int Message_FileCount { get; set; }

        /// <summary>
        /// A copy of the row, for a page that changes it without changing the row that others show.
        /// </summary>
        public Pub_MessageUser Copy() => (Pub_MessageUser)MemberwiseClone();
    }
}
