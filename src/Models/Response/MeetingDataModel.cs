/*
 * One meeting as the server returns it, deserialised from JSON by property name. The list page
 * binds to it and copies it into the booking form for editing.
 */
using System;

namespace SydaTia.Models.Response
{
    public class MeetingDataModel
    {
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Minutes.
        /// </summary>
        public int Duration { get; set; }

        public string MeetingNumber { get; set; }

        public string ConfName { get; set; }

        public string HostName { get; set; }

        public string TToken { get; set; }

        public string TUserID { get; set; }

        public string HostKey { get; set; }

        public bool IsCycle { get; set; }

        public bool HostVideo { get; set; }

        public bool AttendeeVideo { get; set; }

        public bool JoinBeforeHost { get; set; }

        public int RoomId { get; set; }

        public string RoomName { get; set; }

        /// <summary>
        /// The seat count of the meeting's room, passed with RoomName to the booking page when the
        /// meeting is edited.
        /// </summary>
        public int SeatNumber { get; set; }
    }
}
