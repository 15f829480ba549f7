/*
 * Shows one room's name, its seat count formatted through the meetingRoom_seats resource, and its
 * appointments on a TimePicker. The select button raises Selected with the room and with the
 * picker's current period and start time at that moment.
 */
using SydaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// One room of the room list with its day on its own timeline.
    /// </summary>
    public partial class MeetingItemControl : UserControl
    {
        private readonly MeetingRoom room;

        public event Action<MeetingRoom, List<DateTime>, DateTime> Selected;

        public MeetingItemControl(MeetingRoom room)
        {
            InitializeComponent();
            this.room = room;
            roomName.Text = room.Name;
            seatNumber.Text = string.Format((string)FindResource("meetingRoom_seats"), room.SeatNumber);
            timePicker.AppointmentList = room.AppointmentList;
        }

        private void selectBtn_Click(object sender, RoutedEventArgs e)
        {
            Selected?.Invoke(room, timePicker.SelectionPeriod, timePicker.StartTime);
        }
    }
}
