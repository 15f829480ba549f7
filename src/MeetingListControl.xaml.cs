/*
 * Loads the user's meetings from now to a year ahead each time the page is shown. Editing a
 * meeting copies it into an AppointmentDetails and hands it to the booking page of the window held
 * in Tag. It then switches the menu to that page.
 */
using SydaTia.Controls;
using SydaTia.Models.Response;
using SydaTia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SydaTia
{
    /// <summary>
    /// The main window's page 0: the user's coming meetings, each of which opens for editing.
    /// </summary>
    public partial class MeetingListControl : UserControl, IControlBase
    {
        public MeetingListControl()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // A blocking server call on every Init; the list is replaced, not merged.
            meetingList.ItemsSource = App.ConferenceService.GetConfsByLoginNameAndTime(DateTime.Now, DateTime.Now.AddYears(1));
        }

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            var meeting = (MeetingDataModel)((Button)sender).DataContext;
            var mainWindow = Tag as MainWindow;
            // EndTime is derived from StartTime plus Duration minutes, so a 09:00 start with a
            // Duration of 90 ends at 10:30.
            var details = new AppointmentDetails
            {
                ConfName = meeting.ConfName,
                HostKey = meeting.HostKey,
                StartTime = meeting.StartTime,
                EndTime = meeting.StartTime.AddMinutes(meeting.Duration),
                MeetingNumber = meeting.MeetingNumber,
                RoomId = meeting.RoomId,
                IsCycle = meeting.IsCycle,
                HostVideo = meeting.HostVideo,
                AttendeeVideo = meeting.AttendeeVideo,
                JoinBeforeHost = meeting.JoinBeforeHost
            };
            // ignoreInit keeps the filled form when the page's Init runs as it is shown.
            mainWindow.appointmentPage.ignoreInit = true;
            mainWindow.appointmentPage.SetAppointmentInfo(details, meeting.SeatNumber, meeting.RoomName);
            mainWindow.firstLevelMenu.SelectedMenuItemIndex = 1;
        }
    }
}
