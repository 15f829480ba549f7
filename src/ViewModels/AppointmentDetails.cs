/*
 * Carries the settings of one meeting to book or change: its name, host key, time span, room,
 * repeat and video options, and whether attendees may join before the host.
 */
using System;

namespace SydaTia.ViewModels
{
    public class AppointmentDetails
    {
        public string ConfName { get; set; }

        public string HostKey { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan Duration
        {
            // Derived, never stored: 9:00 to 10:30 gives 90 minutes, and an EndTime before
            // StartTime gives a negative span.
            get { return EndTime - StartTime; }
        }

        public string MeetingNumber { get; set; }

        public int RoomId { get; set; }

        public bool IsCycle { get; set; }

        public bool HostVideo { get; set; }

        public bool AttendeeVideo { get; set; }

        public bool JoinBeforeHost { get; set; }
    }
}
