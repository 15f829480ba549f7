using SydaTia.ViewModels;

namespace SydaTia.Models.Response
{
    public class AccountResult
    {
        public AccountType AccountType { get; set; }

        /// <summary>
        /// Null for a shared account.
        /// </summary>
        public MeetingRoom PrivateMeetingRoom { get; set; }
    }
}
