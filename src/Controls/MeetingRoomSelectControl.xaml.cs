using SydaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// The shared rooms that the last search found, a page at a time.
    /// </summary>
    public partial class MeetingRoomSelectControl : UserControl
    {
        private const int PageSize = 5;
        private List<MeetingRoom> rooms = new List<MeetingRoom>();
        private int pageIndex;
        private DateTime date;
        private DateTime scrollTime;

        public event Action BeforePageChanged;
        public event Action<List<Appointment>> PageChanged;
        public event Action<MeetingRoom, List<DateTime>, DateTime> MeetingRoomSelected;

        public MeetingRoomSelectControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the rooms of the day with numParties seats or more (under 1: any) that are free for
        /// duration minutes from startTime (DateTime.MinValue or a duration under 1: at any time),
        /// and shows the first page. Returns the appointments of the rooms shown.
        /// </summary>
        public List<Appointment> SearchMeetingRooms(DateTime date, DateTime startTime, int duration, int numParties)
        {
            this.date = date;
            scrollTime = startTime == DateTime.MinValue ? date : startTime;
            rooms = App.ConferenceService.SearchMeetingRooms(date, startTime, duration, numParties);
            pageIndex = 0;
            return ShowPage();
        }

        private List<Appointment> ShowPage()
        {
            meetingList.Children.Clear();
            var appointments = new List<Appointment>();
            foreach (var room in rooms.Skip(pageIndex * PageSize).Take(PageSize))
            {
                var item = new MeetingItemControl(room);
                item.timePicker.ParentScroll = listScroll;
                item.timePicker.StartTime = scrollTime;
                item.timePicker.GenerateTimes(date, true);
                item.Selected += (selectedRoom, period, startTime) => MeetingRoomSelected?.Invoke(selectedRoom, period, startTime);
                meetingList.Children.Add(item);
                appointments.AddRange(room.AppointmentList);
            }
            pageText.Text = string.Format("{0}/{1}", pageIndex + 1, Math.Max(1, (rooms.Count + PageSize - 1) / PageSize));
            return appointments;
        }

        private void previousPageBtn_Click(object sender, RoutedEventArgs e)
        {
            ChangePage(pageIndex - 1);
        }

        private void nextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            ChangePage(pageIndex + 1);
        }

        private void ChangePage(int page)
        {
            if (page < 0 || page * PageSize >= rooms.Count)
            {
                return;
            }
            BeforePageChanged?.Invoke();
            pageIndex = page;
            PageChanged?.Invoke(ShowPage());
        }
    }
}
