/*
 * Message folders; only Inbox is defined, with value zero.
 */
namespace Solmedex.Model.Tables
{
    public enum EnumMessageFolder
    {
        Inbox
    }
}
