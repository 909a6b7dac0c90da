/*
 * Describes an uploaded file by name and size, under a company.
 */
namespace Solmedex.Model.Tables
{
    public class Pub_MessageFile
    {
        public long MessageFile_Company_Ref { get; set; }
        public string MessageFile_FileName { get; set; }
        public long MessageFile_Size { get; set; }
    }
}
