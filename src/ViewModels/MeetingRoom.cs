/*
 * Describes one meeting room by ID, name and seat count, with the appointments booked in it.
 */
using System.Collections.ObjectModel;

namespace SydaTia.ViewModels
{
    public class MeetingRoom
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int SeatNumber { get; set; }

        public ObservableCollection<Appointment> AppointmentList { get; set; }
    }
}
