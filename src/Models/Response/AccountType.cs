/*
 * Exclusive accounts come with a private room; shared accounts have none.
 */
namespace SydaTia.Models.Response
{
    public enum AccountType
    {
        Shared,
        Exclusive
    }
}
