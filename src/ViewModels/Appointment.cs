/*
 * Holds one booked meeting as a room's schedule lists it: its start and end, meeting number, name,
 * host, TToken and TUserID.
 */
using System;

namespace SydaTia.ViewModels
{
    public class Appointment
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string MeetingNumber { get; set; }

        public string ConfName { get; set; }

        public string HostName { get; set; }

        public string TToken { get; set; }

        public string TUserID { get; set; }
    }
}
