/*
 * How MainWindow passes on an invitation: a mail link, a box, or the clipboard.
 */
namespace SydaTia.Models.Response
{
    public enum InvitationType
    {
        Mail,
        TextOnly,
        CopyOnly
    }
}
