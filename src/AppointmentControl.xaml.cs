/*
 * Runs a meeting booking form that both creates and edits meetings, with two layouts chosen by
 * App.AccountType. Shared accounts first search a room list by start time, duration and party
 * size, then pick a room and fill in details; exclusive accounts go straight to the details form
 * with App.PrivateMeetingRoom. The calendar, time picker and the date, start and duration inputs
 * update one another through event handlers. Appointment lists are fetched on pool threads and
 * applied back on the UI thread through the Dispatcher. Init resets the form unless ignoreInit
 * suppresses one call, SetAppointmentInfo switches it to edit mode, and okBtn_Click validates the
 * form, calls the reservation or modify service and then opens the invitation.
 */
using SydaTia.Controls;
using SydaTia.Models.Response;
using SydaTia.ServiceLogic;
using SydaTia.ViewModels;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SydaTia
{
    /// <summary> 
    /// AppointmentControl.xaml 的交互逻辑 
    /// </summary> 
    public partial class AppointmentControl : UserControl, SydaTia.Controls.IControlBase
    {
        //搜索按钮的可用和不可用背景
        private ImageBrush searchNormal = null;
        private ImageBrush searchActive = null;

        /// <summary>
        /// Start time of the meeting loaded by SetAppointmentInfo; okBtn_Click writes it back into
        /// timeInput when the service rejects an update.
        /// </summary>
        private DateTime meetingStartTime;

        public static string MeetingTheme = null;

        /// <summary>
        /// When true, the next Init call leaves the form as it is, disables the recurrence checkbox
        /// and clears this flag, so it suppresses exactly one reset.
        /// </summary>
        public bool ignoreInit { get; set; }

        public AppointmentControl()
        {
            BizDebugger.Instance.Debug("Start init AppointmentControl");
            InitializeComponent();

            // Hover brushes for the search button, loaded once from application resources and
            // swapped by searchBtn_MouseEnter and searchBtn_MouseLeave.
            searchNormal = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/images/icon-search.png")));
            searchActive = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/images/icon-search-selected.png")));

            // Starts the once-per-second time zone watcher, which keeps running for the life of
            // the process.
            AutoRefreshTimeZone();

            // The duration hour lists hold 0 to 23.
            for (int i = 0; i < 24; i++)
            {
                hourInput.AddItem(i);
                searchHour.AddItem(i);
            }
            // Index 1 of the hour list holds the value 1, so together with minute index 0 a room
            // search defaults to a duration of one hour.
            searchHour.SelectItemIndex(1);

            // The minute lists hold 0, 15, 30 and 45, so durations step in quarter hours.
            for (int i = 0; i < 4; i++)
            {
                minInput.AddItem(i * 15);
                searchMin.AddItem(i * 15);
            }
            searchMin.SelectItemIndex(0);
            // A paste does not go through PreviewTextInput, so pasted text is checked separately
            // by PasteHandler.
            DataObject.AddPastingHandler(this.txtHostPassword, PasteHandler);
        }

        /// <summary>
        /// Uses the same label formula as the watcher in AutoRefreshTimeZone, but writes the label
        /// whether or not it changed.
        /// </summary>
        private void RefreshTimeZone()
        {
            // ClearCachedData drops the cached local zone, so TimeZoneInfo.Local reflects any
            // change made in the system settings since the last read.
            TimeZoneInfo.ClearCachedData();
            // The label joins StandardName with the display name cut after its first ')'. For a
            // display name starting "(UTC+08:00)" the kept part is "(UTC+08:00)", and UTC then
            // becomes GMT. With no ')' in the name, IndexOf gives -1 and the kept part is empty.
            var newTimeZone = TimeZoneInfo.Local.StandardName + " " + TimeZoneInfo.Local.DisplayName.Substring(0, TimeZoneInfo.Local.DisplayName.IndexOf(')') + 1);
            newTimeZone = newTimeZone.Replace("UTC", "GMT");
            timeZoneInfo.Text = newTimeZone;
        }

        private void timeZoneInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the system time zone dialog; the watcher thread picks up any change within
            // about a second.
            App.ConferenceService.DisplaySystemTimeZoneDialog();
        }

        /// <summary>
        /// Starts a background thread whose loop never exits. Once a second it marshals a check
        /// onto the UI thread, because timeZoneInfo may only be touched there.
        /// </summary>
        private void AutoRefreshTimeZone()
        {
            new Thread(() =>
            {
                while (true)
                {
                    // Invoke blocks the watcher until the UI thread has run the check at
                    // SystemIdle priority, so checks never pile up behind one another.
                    this.Dispatcher.Invoke(DispatcherPriority.SystemIdle,
                        new DelegateSetNewestTimeZone(() =>
                        {
                            TimeZoneInfo.ClearCachedData();
                            var newTimeZone = TimeZoneInfo.Local.StandardName + " " + TimeZoneInfo.Local.DisplayName.Substring(0, TimeZoneInfo.Local.DisplayName.IndexOf(')') + 1);
                            newTimeZone = newTimeZone.Replace("UTC", "GMT");
                            // The label is written only when its text differs, so an unchanged
                            // zone leaves the label untouched.
                            if (newTimeZone != timeZoneInfo.Text)
                            {
                                timeZoneInfo.Text = newTimeZone;
                            }
                        }));
                    Thread.Sleep(1000);
                }
            })
            {
                // IsBackground lets the process exit without this thread being stopped first.
                Name = "TimeZoneWatcherThread",
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// A parameterless delegate type that carries the time zone check into Dispatcher.Invoke.
        /// </summary>
        private delegate void DelegateSetNewestTimeZone();

        public void Init()
        {
            var init = new BizDebugger("AppointmentControl.Init");
            // A full reset happens only when no caller asked to skip it; the else branch handles
            // the one-shot skip.
            if (!ignoreInit)
            {
                cbxIsCycle.IsEnabled = true;
                // Shared accounts start on the room search and the room list. Exclusive accounts
                // go straight to the meeting details form.
                if (AccountType.Shared == App.AccountType)
                {

                    // The search duration goes back to 1 hour 0 minutes, and recurring meetings
                    // are not offered to shared accounts.
                    searchHour.SelectItemIndex(1);
                    searchMin.SelectItemIndex(0);
                    cbxIsCycle.Visibility = Visibility.Collapsed;
                    searchContainer.Visibility = Visibility.Visible;
                    meetingRoomList.Visibility = Visibility.Visible;
                    meetingInfoContainer.Visibility = Visibility.Collapsed;

                }
                else if (App.AccountType == AccountType.Exclusive)
                {
                    roomInfoContainer.Visibility = Visibility.Collapsed;

                    searchContainer.Visibility = Visibility.Collapsed;
                    meetingRoomList.Visibility = Visibility.Collapsed;
                    meetingInfoContainer.Visibility = Visibility.Visible;
                    
                }
                init.Debug("Finished the 1st step");
                // Assigning AddNew runs the ControlStatus setter, which relabels the OK button,
                // unchecks the host password and shows the add-mode panels. The fresh
                // AppointmentDetails then gets a default name from the ConfInfo setter.
                ControlStatus = AppointmentControlStatus.AddNew;
                this.ConfInfo = new AppointmentDetails();
                timePicker.ClearSelectionPeriod();
                timePicker.ParentScroll = scrollView;
                // The Items.Count check makes the party-size list load only once per control. Its
                // first entry is the no-limit choice, with value 0.
                if (App.AccountType == AccountType.Shared && searchParticipantNum.numberList.Items.Count == 0)
                {
                    meetingRoomList.Visibility = Visibility.Visible;
                    searchParticipantNum.AddItem((string)this.FindResource("appointment_noLimit"), 0);
                    // GetRoomNumParties is a service call, so it runs on a pool thread. Each size
                    // is added back on the UI thread through BeginInvoke and used as both label
                    // and number.
                    Action<object> action = (theControl) =>
                    {
                        NumberComboBoxControl comboxControl = theControl as NumberComboBoxControl;
                        var res = App.ConferenceService.GetRoomNumParties();
                        if (res != null && res.NumParties != null && res.NumParties.Any())
                        {
                            Action<int> addComboboxItem = (parties) =>
                            {
                                if (comboxControl != null)
                                {
                                    comboxControl.AddItem(parties, parties);
                                }
                            };
                            foreach (var parties in res.NumParties)
                            {
                                Dispatcher.BeginInvoke(addComboboxItem, parties);
                            }
                        }
                    };
                    // The no-limit entry is selected before the background load, so a search made
                    // before the sizes arrive uses party size 0.
                    searchParticipantNum.SelectItemIndex(0);
                    Task.Factory.StartNew(action, searchParticipantNum);
                }
                init.Debug("Finished room list loading");
                // ClearSearch rounds the search start from the calendar's current selected date.
                // The calendar is then moved to now before the meeting list and the room list are
                // built from it.
                ClearSearch();
                meetingCalendar.SetSelectedDateByOtherEvent(DateTime.Now);
                init.Debug("Finished SetSelectedDateByOtherEvent");
                this.GetMeetingList(this.meetingCalendar.SelectedDate);
                init.Debug("Finished GetMeetingList");
                if (AccountType.Shared == App.AccountType)
                {
                    // Shared accounts also fill the room list for the day, through the unfiltered
                    // InitMeetingRooms path.
                    InitMeetingRooms(meetingCalendar.SelectedDate);
                    init.Debug("Finished SearchMeetingRooms");
                }
                datePicker.SetDate(meetingCalendar.SelectedDate);
                init.Debug("Finished SetDate");
            }
            else
            {
                // On a skipped reset, recurrence can't be toggled, and ignoreInit is cleared so
                // the next Init resets normally.
                cbxIsCycle.IsEnabled = false;
                ignoreInit = false; //reset ignoreInit    
            }
            // This runs whether or not the reset was skipped, so every Init call sets an exclusive
            // account's selected room to App.PrivateMeetingRoom.
            if (App.AccountType == AccountType.Exclusive)
            {
                this.SelectedMeetingRoom = App.PrivateMeetingRoom;
            }
            init.Debug("Finished All");
        }

        /// <summary>
        /// appointment control status
        /// </summary>
        public enum AppointmentControlStatus
        {
            /// <summary>
            /// preparing new appointment
            /// </summary>
            AddNew,

            /// <summary>
            /// editing appointment info
            /// </summary>
            Edit
        }

        /// <summary>
        /// Gets or sets the value of appointment control status.
        /// </summary>
        public AppointmentControlStatus ControlStatus
        {
            get { return (AppointmentControlStatus)GetValue(ControlStatusProperty); }
            set
            {
                SetValue(ControlStatusProperty, value);
                // Besides storing the value, the setter rebuilds the form for the mode. AddNew
                // unchecks the host password and calls hostPassword_Checked directly so the
                // password box collapses. Edit hides the calendar and time picker through
                // setEnabled(false) and relabels the button.
                if (value == AppointmentControlStatus.AddNew)
                {
                    okBtn.Content = this.FindResource("appointment_OK");
                    hostPassword.IsChecked = false;
                    this.hostPassword_Checked(null, null);
                    setEnabled(true);
                }
                else if (value == AppointmentControlStatus.Edit)
                {
                    setEnabled(false);
                    okBtn.Content = this.FindResource("appointment_update");
                }
            }
        }

        /// <summary>
        /// Covers the whole month of date: for a day in a 30-day month the range runs from the 1st
        /// at 00:00:00 to the 30th at 23:59:59. Each meeting's end is its start plus Duration
        /// minutes. The service call is synchronous, so callers on the UI thread wait for it.
        /// </summary>
        private List<Appointment> GetAppointmentListForCurrentUser(DateTime date)
        {
            List<Appointment> appointList = new List<Appointment>();
            DateTime startDate = new DateTime(date.Year, date.Month, 1);
            DateTime endDate = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month), 23, 59, 59);
            List<MeetingDataModel> conferences = App.ConferenceService.GetConfsByLoginNameAndTime(startDate, endDate);
            conferences.ForEach(
                (x) =>
                {
                    appointList.Add(new Appointment()
                    {
                        StartTime = x.StartTime,
                        EndTime = x.StartTime.AddMinutes(x.Duration),
                        MeetingNumber = x.MeetingNumber,
                        ConfName = x.ConfName,
                        HostName = x.HostName,
                        TToken = x.TToken,
                        TUserID = x.TUserID
                    });
                }
            );
            return appointList;
        }

        /// <summary>
        /// Refreshes the calendar's booked-day marks for date and, outside the shared room list,
        /// the time picker. The UI resets happen at once. The month's appointments are fetched on a
        /// pool thread and applied back on the UI thread.
        /// </summary>
        private void GetMeetingList(DateTime date, bool clearTimePicker = true)
        {
            var refreshTimepicker = true;
            // In shared mode with the room list showing, the search fields are reset and the time
            // picker is left alone. Otherwise the details form is reset.
            if (App.AccountType == AccountType.Shared)
            {
                if (Visibility.Visible == meetingRoomList.Visibility)
                {
                    refreshTimepicker = false;
                    ClearSearch();
                }
                else
                {
                    ResetDetailsUI();
                }
            }
            Action action = () =>
            {
                var appointmentsForCalender = GetAppointmentListForCurrentUser(date);
                this.Dispatcher.BeginInvoke(new Action<List<Appointment>>((appointsForCalender) =>
                {
                    // A reply for a day that is no longer selected came in late and is dropped.
                    if (date.Date != this.meetingCalendar.SelectedDate.Date)
                    {
                        return;
                    }

                    // The distinct start days of the month's appointments become the calendar's
                    // booked-day marks; three meetings spread over two days give two marks.
                    var bookingDates = from a in appointmentsForCalender
                                       group a by a.StartTime.Date into g
                                       select g.Key;
                    this.meetingCalendar.AppointmentDates = new ObservableCollection<DateTime>(bookingDates);
                    if (refreshTimepicker)
                    {
                        // Exclusive accounts see their own meetings in the time picker. Shared
                        // accounts see the selected room's meetings for the selected day, fetched
                        // synchronously inside this UI-thread callback.
                        if (App.AccountType == AccountType.Exclusive)
                        {
                            this.timePicker.AppointmentList = new ObservableCollection<Appointment>(appointmentsForCalender);
                        }
                        else
                        {
                            var appointmentsOfRoom = GetAppointmentsOfRoom(SelectedMeetingRoom.ID.ToString());
                            this.timePicker.AppointmentList = new ObservableCollection<Appointment>(appointmentsOfRoom);
                        }
                        // When clearTimePicker is false the current time grid stays, and only its
                        // appointment list changes.
                        if (clearTimePicker)
                        {
                            this.timePicker.GenerateTimes(date, true);
                        }
                    }
                }), appointmentsForCalender);

            };
            Task.Factory.StartNew(action);
        }

        /// <summary>
        /// Returns the details form to its default look: email invitation chosen, scrolled to the
        /// top, all three expanders open, and the date picker's start date set to now.
        /// </summary>
        private void ResetDetailsUI()
        {
            useEmailClient.IsChecked = true;
            scrollView.ScrollToTop();
            this.invitationExpander.IsExpanded = true;
            this.meetingExpander.IsExpanded = true;
            this.videoExpander.IsExpanded = true;
            datePicker.SetStartDate(DateTime.Now);
        }

        /// <summary>
        /// A null sender marks an internal call from the calendar handlers, which lists the day's
        /// rooms unfiltered through InitMeetingRooms. A real click filters by duration and party
        /// size through SearchMeetingRooms. The loading box wraps the synchronous search.
        /// </summary>
        private void searchBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = this.Tag as MainWindow;
            mainWindow.ShowLoadingBox();
            if (sender != null)
            {
                SearchMeetingRooms(meetingCalendar.SelectedDate);
            }
            else
            {
                InitMeetingRooms(meetingCalendar.SelectedDate);
            }
            mainWindow.HideLoadingBox();
        }


        /// <summary>
        /// The start time is the date combined with the hour and minute in searchStartTime, with
        /// seconds set to zero. The other search arguments are DateTime.MinValue and -1 twice,
        /// where SearchMeetingRooms passes the date, the duration and the party size.
        /// </summary>
        private List<Appointment> InitMeetingRooms(DateTime date)
        {
            var startTime = date;
            // When date is today, DateTime.Now.Day equals date.Day, so both branches build the
            // same day.
            if (date.Date == DateTime.Now.Date)
            {
                startTime = new DateTime(date.Date.Year, date.Date.Month, DateTime.Now.Day, searchStartTime.SelectedTime.Hour, searchStartTime.SelectedTime.Minute, 0);
            }
            else
            {
                startTime = new DateTime(date.Date.Year, date.Date.Month, date.Date.Day, searchStartTime.SelectedTime.Hour, searchStartTime.SelectedTime.Minute, 0);
            }
            return meetingRoomList.SearchMeetingRooms(startTime, DateTime.MinValue, -1, -1);
        }

        private List<Appointment> SearchMeetingRooms(DateTime date)
        {

            BizDebugger debugger = new BizDebugger("AppointmentControl.SearchMeetingRooms");
            var startTime = DateTime.Now;
            if (date.Date == DateTime.Now.Date)
            {
                startTime = new DateTime(date.Date.Year, date.Date.Month, DateTime.Now.Day, searchStartTime.SelectedTime.Hour, searchStartTime.SelectedTime.Minute, 0);
            }
            else
            {
                startTime = new DateTime(date.Date.Year, date.Date.Month, date.Date.Day, searchStartTime.SelectedTime.Hour, searchStartTime.SelectedTime.Minute, 0);
            }
            // The duration in minutes comes from the search lists: 1 hour and 30 minutes gives 90.
            var duration = (searchHour.SelectedNumber * 60) + searchMin.SelectedNumber;
            debugger.Debug("start populate meeting rooms");
            // A party size of 0 comes from the no-limit entry that Init adds.
            var meetingRoomList = this.meetingRoomList.SearchMeetingRooms(date, startTime, duration, searchParticipantNum.SelectedNumber);
            debugger.Debug("finished populate meeting rooms");
            return meetingRoomList;
        }

        /// <summary>
        /// Rebuilds the time grid of every MeetingItemControl in the room list for the calendar's
        /// selected date. Other children are skipped, and nothing happens while the list is hidden.
        /// </summary>
        private void SetMeetingRoomListStartTime()
        {
            if (Visibility.Visible == meetingRoomList.Visibility)
            {
                foreach (var item in this.meetingRoomList.meetingList.Children)
                {
                    if (item is MeetingItemControl)
                    {
                        (item as MeetingItemControl).timePicker.GenerateTimes(this.meetingCalendar.SelectedDate, true);
                    }
                }
            }
        }

        /// <summary>
        /// In room list mode, the day's rooms are listed again through searchBtn_Click with a null
        /// sender, and then the search fields are reset. In the details form, the new day becomes
        /// the start date with zero duration and the form is reset.
        /// </summary>
        private void meetingCalendar_SelectedDateChanged(DateTime obj)
        {
            MainWindow mainWindow = this.Tag as MainWindow;
            mainWindow.ShowLoadingBox();
            GetMeetingList(this.meetingCalendar.SelectedDate);
            if (Visibility.Visible == meetingRoomList.Visibility)
            {
                searchBtn_Click(null, null);
                ClearSearch();
            }
            else
            {
                this.SelectedDate = obj;
                timeInput.SetTime(obj);
                hourInput.SetNumber(0);
                minInput.SetNumber(0);
                ResetDetailsUI();
            }
            mainWindow.HideLoadingBox();
        }

        /// <summary>
        /// Resets the search duration to 1 hour 0 minutes and rounds the selected date's time up to
        /// the next half hour: 10:20 becomes 10:30, 10:45 becomes 11:00, and 10:00 stays as it is.
        /// </summary>
        private void ClearSearch()
        {
            searchHour.SetNumber(1);
            searchMin.SetNumber(0);
            var startTime = meetingCalendar.SelectedDate;
            if (startTime.Minute > 0 && startTime.Minute <= 30)
            {
                startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, 30, 0);
            }
            else if (startTime.Minute > 30 && startTime.Minute <= 59)
            {
                // Adding the hour before rebuilding carries across midnight: 23:45 becomes 00:00
                // on the next day.
                startTime = startTime.AddHours(1);
                startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, 0, 0);
            }
            searchStartTime.SetTime(startTime);
        }

        /// <summary>
        /// Works like meetingCalendar_SelectedDateChanged, but also moves the date picker and
        /// leaves the details form's time and duration as they are.
        /// </summary>
        private void meetingCalendar_CalendarDateChanged()
        {
            MainWindow mainWindow = this.Tag as MainWindow;
            mainWindow.ShowLoadingBox();
            GetMeetingList(this.meetingCalendar.SelectedDate);
            datePicker.SetDate(this.meetingCalendar.SelectedDate);
            if (Visibility.Visible == meetingRoomList.Visibility)
            {
                searchBtn_Click(null, null);
                ClearSearch();
            }
            mainWindow.HideLoadingBox();
        }

        private void meetingRoomList_MeetingRoomSelected(MeetingRoom room, List<DateTime> selectedPeriod, DateTime startTime)
        {
            // Switches from the room list to the details form for the chosen room. A fresh
            // ConfInfo is created before the room is assigned, so the room setter writes RoomId
            // into the new object.
            searchContainer.Visibility = Visibility.Collapsed;
            meetingRoomList.Visibility = Visibility.Collapsed;
            meetingInfoContainer.Visibility = Visibility.Visible;
            this.ConfInfo = new AppointmentDetails();
            this.SelectedMeetingRoom = room;
            // The booked-day marks are recomputed from the user's month with a synchronous service
            // call.
            var bookingDates = from a in GetAppointmentListForCurrentUser(meetingCalendar.SelectedDate)
                               group a by a.StartTime.Date into g
                               select g.Key;
            this.meetingCalendar.AppointmentDates = new ObservableCollection<DateTime>(bookingDates);
            // The grid is generated before the selection is applied and shown. The period is
            // copied, so later changes to the room list's list don't reach the time picker.
            timePicker.GenerateTimes(this.meetingCalendar.SelectedDate, true);
            this.timePicker.SelectionPeriod = new List<DateTime>(selectedPeriod);
            this.timePicker.UpdateSelectionStatus();
            this.timePicker.StartTime = startTime;
            ResetDetailsUI();
        }

        private void returnToMeetingRoomListBtn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back from the details form to the room list. ResetSelectedDateWithoutEvent
            // keeps the calendar's date without running the date-change handlers. The list is made
            // visible first, so GetMeetingList sees it and clears the search fields.
            MainWindow mainWindow = this.Tag as MainWindow;
            mainWindow.ShowLoadingBox();
            meetingRoomList.Visibility = Visibility.Visible;
            searchContainer.Visibility = Visibility.Visible;
            meetingInfoContainer.Visibility = Visibility.Collapsed;
            this.meetingCalendar.ResetSelectedDateWithoutEvent(meetingCalendar.SelectedDate);
            this.GetMeetingList(this.meetingCalendar.SelectedDate);
            mainWindow.HideLoadingBox();
        }

        /// <summary>
        /// Gets or sets current selected meeting room.
        /// </summary>
        public MeetingRoom SelectedMeetingRoom
        {
            get { return (MeetingRoom)GetValue(SelectedMeetingRoomProperty); }
            set
            {
                SetValue(SelectedMeetingRoomProperty, value);
                // Only shared accounts carry the room into the booking. Its ID goes into
                // ConfInfo.RoomId, and its appointments feed the time picker and, when there are
                // any, the calendar's booked-day marks.
                if (App.AccountType == AccountType.Shared)
                {
                    ConfInfo.RoomId = value.ID;
                    timePicker.DataContext = value;
                    timePicker.AppointmentList = value.AppointmentList;
                    if (value.AppointmentList != null && value.AppointmentList.Any())
                    {
                        var bookingDates = from a in value.AppointmentList
                                           group a by a.StartTime.Date into g
                                           select g.Key;
                        this.meetingCalendar.AppointmentDates = new ObservableCollection<DateTime>(bookingDates);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of appointment detail info.
        /// </summary>
        public AppointmentDetails ConfInfo
        {
            get { return (AppointmentDetails)GetValue(confInfoProperty); }
            set
            {
                AppointmentDetails oldConfInfo = ConfInfo;
                // An empty name is replaced on the passed object itself with the user's nickname
                // followed by the localized default-name text.
                if (string.IsNullOrEmpty(value.ConfName))
                {
                    value.ConfName = $"{App.NickName}{this.FindResource("appointment_defaultMeetingName")}";
                }
                SetValue(confInfoProperty, value);
                // OnPropertyChanged is called directly with the previous and the new object after
                // the value is stored.
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(confInfoProperty, oldConfInfo, value));
            }
        }

        private void timePicker_SelectedTimeBlockChanged(DateTime startTime, DateTime endTime)
        {
            // Copies a block picked in the time picker into the inputs and ConfInfo. The span
            // splits into hours and minutes, so 09:00 to 10:45 gives 1 and 45, and a span that
            // crosses days adds 24 hours per day.
            this.SelectedDate = startTime;
            timeInput.SetTime(startTime);
            var duration = endTime - startTime;
            hourInput.SetNumber((duration.Days * 24) + duration.Hours);
            minInput.SetNumber(duration.Minutes);
            ConfInfo.StartTime = startTime;
            ConfInfo.EndTime = endTime;
            // This writes the chosen times only to an attached debugger's output.
            System.Diagnostics.Debugger.Log(0, "Test", string.Format("Start:{0}, End:{1}", startTime.ToString("HH:mm"), endTime.ToString("HH:mm")) + "\n");
        }

        private void meetingCalendar_CalendarDateChangedByOther()
        {
            // Handles a calendar date set from elsewhere, but only while the room list shows;
            // passing false keeps the current time grid.
            if (Visibility.Visible == meetingRoomList.Visibility)
            {
                MainWindow mainWindow = this.Tag as MainWindow;
                mainWindow.ShowLoadingBox();
                GetMeetingList(this.meetingCalendar.SelectedDate, false);
                datePicker.SetDate(this.meetingCalendar.SelectedDate);
                mainWindow.HideLoadingBox();
            }
        }

        /// <summary>
        /// Gets the selected date.
        /// </summary>
        /// <value>
        /// The selected date.
        /// </value>
        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set
            {
                // The setter also pushes the date into datePicker, so any assignment here moves
                // the visible date picker as well.
                DateTime oldDate = SelectedDate;
                SetValue(SelectedDateProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(SelectedDateProperty, oldDate, value));
                datePicker.SetDate(value);
            }
        }

        /// <summary>
        /// Sets the appointment info.
        /// </summary>
        /// <param name="appointmentInfo">The appointment info.</param>
        public void SetAppointmentInfo(AppointmentDetails appointmentInfo, int seatNum, string roomName)
        {
            // Edit mode is set first, so setEnabled(false) hides the calendar and time picker and
            // the OK button reads as update before the fields are filled.
            this.ControlStatus = AppointmentControlStatus.Edit;
            if (App.AccountType == AccountType.Exclusive)
            {
                // Exclusive accounts load their month's meetings into the time picker; this call
                // is synchronous.
                var appointmentsForCalendar = GetAppointmentListForCurrentUser(meetingCalendar.SelectedDate);
                this.timePicker.AppointmentList = new ObservableCollection<Appointment>(appointmentsForCalendar);
            }
            // The assigned room is built from just the seat count and the name. In shared mode,
            // its setter writes into the ConfInfo that appointmentInfo replaces on the next line.
            this.SelectedMeetingRoom = new MeetingRoom() { SeatNumber = seatNum, Name = roomName };
            this.ConfInfo = appointmentInfo;
            // Kept so that a failed update in okBtn_Click can put the original start back into
            // timeInput.
            this.meetingStartTime = appointmentInfo.StartTime;
            if (AccountType.Shared == App.AccountType)
            {
                cbxIsCycle.Visibility = Visibility.Collapsed;
            }
            searchContainer.Visibility = Visibility.Collapsed;
            meetingRoomList.Visibility = Visibility.Collapsed;
            meetingInfoContainer.Visibility = Visibility.Visible;
            // The host password box opens when the meeting already has a HostKey.
            // hostPassword_Checked is then called so the box matches the checkbox.
            hostPassword.IsChecked = !string.IsNullOrEmpty(this.ConfInfo.HostKey);
            cbxIsCycle.IsChecked = appointmentInfo.IsCycle;
            this.hostPassword_Checked(null, null);
            this.SelectedDate = appointmentInfo.StartTime;
            // The existing meeting's span is marked in the time picker from its start and end.
            timePicker.ClearSelectionPeriod();
            timePicker.AddSelectionPeriodTime(appointmentInfo.StartTime, false);
            timePicker.AddSelectionPeriodTime(appointmentInfo.EndTime, true);
            ResetDetailsUI();
        }

        private void setEnabled(bool isAdd)
        {
            // Add mode shows the room info, calendar and time picker and hides cancel. The
            // back-to-room-list button appears only for shared accounts in add mode. Edit mode
            // hides those parts, adds a 20-unit top margin and shows cancel. Shared accounts in
            // edit mode also lock the date, start time and duration.
            roomInfoContainer.Visibility = isAdd ? Visibility.Visible : Visibility.Collapsed;
            returnToMeetingRoomListBtn.Visibility = isAdd ? (AccountType.Shared == App.AccountType ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
            meetingCalendar.Visibility = isAdd ? Visibility.Visible : Visibility.Collapsed;
            timePicker.Visibility = isAdd ? Visibility.Visible : Visibility.Collapsed;
            scrollView.Margin = isAdd ? new Thickness(0) : new Thickness(0, 20, 0, 0);
            cancelBtn.Visibility = isAdd ? Visibility.Collapsed : Visibility.Visible;
            if (App.AccountType == AccountType.Shared)
            {
                datePicker.IsEnabled = isAdd;
                timeInput.IsEnabled = isAdd;
                hourInput.IsEnabled = isAdd;
                minInput.IsEnabled = isAdd;
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Validates the form, then books or updates the meeting through the service call that
            // matches the account type and mode. It then opens the chosen invitation and resets
            // the form.
            string msg = "";
            MainWindow mainWindow = Tag as MainWindow;
            if (string.IsNullOrEmpty(this.txtTopic.Text))
            {
                mainWindow.ShowMessageBox((string)FindResource("appointment_emptyTopic"));
                return;
            }
            // The start is replaced by timeInput's value only when its hour or minute differs, so
            // the time typed into the input takes precedence over a block picked earlier.
            if (timeInput.SelectedTime.Hour != ConfInfo.StartTime.Hour || timeInput.SelectedTime.Minute != ConfInfo.StartTime.Minute)
            {
                ConfInfo.StartTime = timeInput.SelectedTime;
            }

            // The duration comes from the inputs in minutes: 2 hours 15 minutes gives 135. EndTime
            // is rebuilt from the start only when this differs from ConfInfo.Duration.
            var duration = hourInput.SelectedNumber * 60 + minInput.SelectedNumber;
            if (ConfInfo.Duration.TotalMinutes != duration)
            {
                ConfInfo.EndTime = ConfInfo.StartTime.Add(TimeSpan.FromMinutes(duration));
            }
            // The checks run in order: a start in the past, then a zero duration, then a host key
            // of 1 to 5 characters. The last one throws RalbeVikUIBizException instead of showing
            // a message box.
            if (ConfInfo.StartTime < DateTime.Now)
            {
                mainWindow.ShowMessageBox((string)FindResource("appointment_pastBlock"));
                return;
            }
            if (ConfInfo.Duration.TotalMinutes == 0)
            {
                mainWindow.ShowMessageBox((string)FindResource("appointment_invalidDuration"));
                return;
            }
            if (!string.IsNullOrEmpty(this.ConfInfo.HostKey) && this.ConfInfo.HostKey.Length < 6)
            {
                throw new RalbeVikUIBizException(this.TryFindResource("InvalidMeetingPassword").ToString());
            }
            var debug = new BizDebugger();
            mainWindow.ShowLoadingBox();
            bool resSuccess = false;
            string meetingId = "";
            // For new meetings the reservation call fills meetingId; for edits it comes from
            // ConfInfo. Only the add calls set msg.
            switch (this.ControlStatus)
            {
                case AppointmentControlStatus.AddNew:
                    {
                        if (AccountType.Shared == App.AccountType)
                        {
                            resSuccess = App.ConferenceService.ShareUserconfReservation(this.ConfInfo, ref meetingId, out msg);
                        }
                        else if (App.AccountType == AccountType.Exclusive)
                        {
                            resSuccess = App.ConferenceService.ConfReservation(ConfInfo, ref meetingId, out msg);
                        }
                        break;
                    }
                case AppointmentControlStatus.Edit:
                    {

                        meetingId = ConfInfo.MeetingNumber;
                        if (AccountType.Shared == App.AccountType)
                        {
                            resSuccess = App.ConferenceService.ShareconfModify(this.ConfInfo);
                        }
                        else if (App.AccountType == AccountType.Exclusive)
                        {
                            resSuccess = App.ConferenceService.ConfModify(ConfInfo);
                        }
                        break;
                    }
            }
            debug.Debug("---okBtn_Click--- Finished call ConfReservation API");
            if (resSuccess)
            {
                // On success, the meeting number, topic, start and duration are handed to
                // MainWindow before the invitation type is chosen.
                mainWindow.InviteMeetingNumber = meetingId;
                mainWindow.InviteMeetingName = this.txtTopic.Text;
                mainWindow.InviteMeetingStartTime = this.ConfInfo.StartTime;
                mainWindow.InviteMeetingDuration = (int)this.ConfInfo.Duration.TotalMinutes;
                if (useText.IsChecked.Value)
                {
                    mainWindow.InvitationType = InvitationType.TextOnly;
                    mainWindow.ShowInviteBox();
                }
                else if (useEmailClient.IsChecked.Value)
                {
                    // For email, IsStartMail is true only while InvitationType is assigned, and no
                    // invite box is shown.
                    mainWindow.IsStartMail = true;
                    mainWindow.InvitationType = InvitationType.Mail;
                    mainWindow.IsStartMail = false;
                }
                else
                {
                    mainWindow.InvitationType = InvitationType.CopyOnly;
                    mainWindow.ShowInviteBox();
                }
                debug.Debug("---okBtn_Click--- Finished start the 3rd library");
                // A new booking clears the form through Init, while an edit returns to the first
                // menu item.
                switch (this.ControlStatus)
                {
                    case AppointmentControlStatus.AddNew:
                        {
                            Init();
                            break;
                        }
                    case AppointmentControlStatus.Edit:
                        {
                            mainWindow.firstLevelMenu.SelectedMenuItemIndex = 0;
                            break;
                        }
                }
                debug.Debug("---okBtn_Click--- Finished init()");
            }
            else
            {
                switch (this.ControlStatus)
                {
                    case AppointmentControlStatus.Edit:
                        {
                            // Assigning Edit again reruns the setter and reapplies the edit-mode
                            // layout before the failure message. timeInput then gets the original
                            // start back.
                            this.ControlStatus = AppointmentControlStatus.Edit;
                            mainWindow.ShowMessageBox((string)this.FindResource("appointment_modifyFailed"));
                            timeInput.SetTime(this.meetingStartTime);
                            break;
                        }
                    default:
                        {
                            // A failed add shows the already-existed message when msg equals
                            // "202", and the generic reservation failure otherwise.
                            if (msg.Equals("202"))
                            {
                                mainWindow.ShowMessageBox((string)this.FindResource("appointment_haveExisted"));
                            }
                            else
                            {
                                mainWindow.ShowMessageBox((string)this.FindResource("appointment_reserveFailed"));
                            }
                            break;
                        }
                }
            }
            debug.Debug("---okBtn_Click--- start ResetDetailsUI");
            // The details form is reset whether the call succeeded or not.
            this.ResetDetailsUI();
            debug.Debug("---okBtn_Click--- Finished ResetDetailsUI");
            mainWindow.HideLoadingBox();
        }

        private void hourInput_SelectedNumberChanged(int obj)
        {
            // Checks the time picker selection again from the current start and duration inputs
            // whenever the hour changes. Only Occupied and BeforeNow produce a message; other
            // results pass silently.
            var validStatus = timePicker.SetSelectStartTime(timeInput.SelectedTime, hourInput.SelectedNumber, minInput.SelectedNumber, ConfInfo.MeetingNumber);
            var mainWindow = this.Tag as MainWindow;
            switch (validStatus)
            {
                case InvalidTimeBlockEnum.Occupied:
                    mainWindow.ShowMessageBox((string)this.FindResource("appointment_invalidBlock"));
                    break;
                case InvalidTimeBlockEnum.BeforeNow:
                    mainWindow.ShowMessageBox((string)this.FindResource("appointment_pastBlock"));
                    break;
            }
        }


        private void timeInput_SelectedTimeChanged(DateTime obj)
        {
            // Runs the same check as hourInput_SelectedNumberChanged, here when the start time
            // input changes.
            var validStatus = timePicker.SetSelectStartTime(timeInput.SelectedTime, hourInput.SelectedNumber, minInput.SelectedNumber, ConfInfo.MeetingNumber);
            MainWindow mainWindow = Tag as MainWindow;
            switch (validStatus)
            {
                case InvalidTimeBlockEnum.Occupied:
                    mainWindow.ShowMessageBox((string)this.FindResource("appointment_invalidBlock"));
                    break;
                case InvalidTimeBlockEnum.BeforeNow:
                    mainWindow.ShowMessageBox((string)this.FindResource("appointment_pastBlock"));
                    break;
            }
        }

        /// <summary>
        /// Returns the meetings of roomId on the calendar's selected day, keeping only start, end
        /// (start plus Duration minutes) and name. The service call is synchronous.
        /// </summary>
        private List<Appointment> GetAppointmentsOfRoom(string roomId)
        {
            List<Appointment> appointList = new List<Appointment>();
            App.ConferenceService.GetRoomConfs(roomId, this.meetingCalendar.SelectedDate.Date).ForEach(
                (x) =>
                {
                    appointList.Add(new Appointment()
                    {
                        StartTime = x.StartTime,
                        EndTime = x.StartTime.AddMinutes(x.Duration),
                        ConfName = x.ConfName
                    });
                }
            );
            return appointList;
        }

        private void GetMeetingsOfSelectedRoom(string roomId)
        {
            // Uses the same mapping as GetAppointmentsOfRoom, but puts the result straight into
            // the time picker and regenerates its grid for the selected day.
            var meetings = App.ConferenceService.GetRoomConfs(roomId, this.meetingCalendar.SelectedDate.Date);
            List<Appointment> appointList = new List<Appointment>();
            meetings.ForEach(
                (x) =>
                {
                    appointList.Add(new Appointment()
                    {
                        StartTime = x.StartTime,
                        EndTime = x.StartTime.AddMinutes(x.Duration),
                        ConfName = x.ConfName
                    });
                }
            );
            timePicker.AppointmentList = new ObservableCollection<Appointment>(appointList);
            timePicker.GenerateTimes(meetingCalendar.SelectedDate, true);
        }

        private void hostPassword_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the password box only while the checkbox is ticked. It is also called directly
            // from the ControlStatus setter and from SetAppointmentInfo.
            txtHostPassword.Visibility = (hostPassword.IsChecked.Value) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void hostPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            // Collapses the box and empties the typed password.
            txtHostPassword.Visibility = (hostPassword.IsChecked.Value) ? Visibility.Visible : Visibility.Collapsed;
            txtHostPassword.Text = "";
        }

        #region 显示循环会议操作区域
        private void cbxIsCycle_Checked(object sender, RoutedEventArgs e)
        {
            // The recurring-meeting hint is shown only while the recurrence checkbox is ticked.
            this.cycleMeetingTip.Visibility = Visibility.Visible;
        }

        private void cbxIsCycle_Unchecked(object sender, RoutedEventArgs e)
        {
            this.cycleMeetingTip.Visibility = Visibility.Collapsed;
        }
        #endregion

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = Tag as MainWindow;
            // Leaves edit mode by selecting the first top-level menu item, the same step a
            // successful edit takes.
            mainWindow.firstLevelMenu.SelectedMenuItemIndex = 0;
        }

        private void timePicker_SelectedTimeBlockCleared()
        {
            // After the block selection is cleared, a future day starts at 08:00, today keeps the
            // calendar's selected time, and the duration returns to zero.
            var time = meetingCalendar.SelectedDate;
            if (meetingCalendar.SelectedDate.Date > DateTime.Now.Date)
            {
                time = meetingCalendar.SelectedDate.Date.AddHours(8);
            }
            timeInput.SetTime(time);
            hourInput.SetNumber(0);
            minInput.SetNumber(0);
            // ConfInfo is set to midnight of the selected day at both ends, unless a skipped Init
            // is pending through ignoreInit.
            if (!ignoreInit && ConfInfo != null)
            {
                ConfInfo.StartTime = meetingCalendar.SelectedDate.Date;
                ConfInfo.EndTime = meetingCalendar.SelectedDate.Date; //重置会议预约时间
            }
        }

        private void meetingRoomList_PageChanged(List<Appointment> appointmentList)
        {
            // Runs after the room list changes page. The booked-day marks are recomputed
            // synchronously, each room's grid is rebuilt, and the loading box opened by
            // meetingRoomList_BeforePageChanged is hidden.
            var bookingDates = from a in GetAppointmentListForCurrentUser(meetingCalendar.SelectedDate)
                               group a by a.StartTime.Date into g
                               select g.Key;
            this.meetingCalendar.AppointmentDates = new ObservableCollection<DateTime>(bookingDates);
            SetMeetingRoomListStartTime();
            var mainWindow = Tag as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.HideLoadingBox();
            }
        }

        private void meetingRoomList_BeforePageChanged()
        {
            // Opens the loading box that meetingRoomList_PageChanged hides; both handlers skip
            // this when Tag isn't a MainWindow.
            var mainWindow = Tag as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ShowLoadingBox();
            }
        }

        private void datePicker_SelectedDateChanged(DateTime selectedDate)
        {
            // Forwards the date picker's choice to the calendar so both show the same day.
            this.meetingCalendar.SetSelectedDate(selectedDate);
        }

        #region 会议密码输入限制
        private void txtHostPassword_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern is anchored at both ends, so input is accepted only when it is made
            // entirely of ASCII letters and digits, as a paste is.
            Regex regex = new Regex("^[a-zA-Z0-9]+$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void txtHostPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space and keys taken by an input method editor are rejected at key level. This keeps
            // the password to the same letter-and-digit set that the text filter enforces.
            if (e.Key == Key.Space || e.Key == Key.ImeProcessed)
            {
                e.Handled = true;
            }
        }
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Cancels the paste unless the clipboard holds a string made only of ASCII letters and
            // digits. Non-text data is always rejected.
            Boolean isText = false;
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                if (IsAlphabetic(text))
                {
                    isText = true;
                }
            }

            if (!isText)
            {
                e.CancelCommand();
            }
        }

        bool IsAlphabetic(string s)
        {
            // Returns true only for a non-empty string of ASCII letters and digits, the same
            // pattern the typing filter uses.
            Regex regex = new Regex("^[a-zA-Z0-9]+$");
            return regex.IsMatch(s);
        }
        #endregion
        private void searchBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // On hover, the search button switches to the highlighted brush loaded in the
            // constructor; searchBtn_MouseLeave restores the normal one.
            this.searchBtn.Background = searchActive;
        }

        private void searchBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            this.searchBtn.Background = searchNormal;
        }

        /// <summary>
        /// Backing stores for the public properties. The CLR setters add behavior, so code that
        /// calls SetValue directly skips that behavior.
        /// </summary>
        public static readonly DependencyProperty ControlStatusProperty =
            DependencyProperty.Register("ControlStatus", typeof(AppointmentControlStatus), typeof(AppointmentControl), new PropertyMetadata(AppointmentControlStatus.AddNew));

        public static readonly DependencyProperty SelectedMeetingRoomProperty =
            DependencyProperty.Register("SelectedMeetingRoom", typeof(MeetingRoom), typeof(AppointmentControl), new PropertyMetadata(null));

        /// <summary>
        /// The default AppointmentDetails is one instance shared by every control until its
        /// ConfInfo is assigned.
        /// </summary>
        public static readonly DependencyProperty confInfoProperty =
            DependencyProperty.Register("ConfInfo", typeof(AppointmentDetails), typeof(AppointmentControl), new PropertyMetadata(new AppointmentDetails()));

        /// <summary>
        /// The default date is computed once, when the type is first initialized, from
        /// App.GetMeetingBaseDate applied to the time at that moment.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(AppointmentControl), new PropertyMetadata(App.GetMeetingBaseDate(DateTime.Now)));
    }
}
