/*
 * Links a message file to a message, each by its id.
 */
namespace Solmedex.Model.Tables
{
    public class Pub_MessageAttachment
    {
        public long MessageAttachment_MessageFile_Ref { get; set; }
        public long MessageAttachment_Messgae_Ref { get; set; }
    }
}
