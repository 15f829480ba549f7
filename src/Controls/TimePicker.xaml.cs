/*
 * Lays one day out as 48 half-hour buttons, each 48 wide, and colours each block by state, with
 * selected taking precedence over occupied, occupied over past, and past over free. The selection
 * is a list holding a start and an end, or it is empty. Clicks, AddSelectionPeriodTime and
 * SetSelectStartTime change it. UpdateSelectionStatus and ClearSelectionPeriod redraw it and
 * report it through SelectedTimeBlockChanged or SelectedTimeBlockCleared. GenerateTimes creates
 * the buttons, so colouring and scrolling do nothing before it runs.
 */
using SydaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SydaTia.Controls
{
    /// <summary>
    /// One day in half-hour blocks, each free, occupied by an entry of AppointmentList, past, or in
    /// the selected period.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        private const int BlockMinutes = 30;
        private const double BlockWidth = 48;
        private ObservableCollection<Appointment> appointmentList;
        private List<DateTime> selectionPeriod = new List<DateTime>();
        /// <summary>
        /// The default scroll target is 8:00 today, used when GenerateTimes runs before StartTime
        /// is set.
        /// </summary>
        private DateTime startTime = DateTime.Today.AddHours(8);

        public event Action<DateTime, DateTime> SelectedTimeBlockChanged;
        public event Action SelectedTimeBlockCleared;

        public TimePicker()
        {
            InitializeComponent();
        }

        public ObservableCollection<Appointment> AppointmentList
        {
            get { return appointmentList; }
            set
            {
                appointmentList = value;
                // Recolours the existing buttons; before GenerateTimes there are none.
                ShowStatus();
            }
        }

        /// <summary>
        /// The period's start and end, or empty. Setting it shows nothing until UpdateSelectionStatus.
        /// </summary>
        public List<DateTime> SelectionPeriod
        {
            get { return selectionPeriod; }
            set { selectionPeriod = value; }
        }

        /// <summary>
        /// The time that the timeline scrolls to.
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set
            {
                startTime = value;
                // Scrolls to the block holding the time of day. Example: 9:45 is 585 minutes,
                // floor(585/30) is 19 blocks, and 19*48 gives an offset of 912.
                timeScroll.ScrollToHorizontalOffset(Math.Floor(value.TimeOfDay.TotalMinutes / BlockMinutes) * BlockWidth);
            }
        }

        /// <summary>
        /// The page's ScrollViewer, which gets the mouse wheel over the timeline.
        /// </summary>
        public ScrollViewer ParentScroll { get; set; }

        public void GenerateTimes(DateTime date, bool clearSelection)
        {
            blockPanel.Children.Clear();
            for (var block = date.Date; block < date.Date.AddDays(1); block = block.AddMinutes(BlockMinutes))
            {
                var button = new Button { Content = block.ToString("HH:mm"), Tag = block, Width = BlockWidth, BorderBrush = Brushes.LightGray };
                button.Click += block_Click;
                blockPanel.Children.Add(button);
            }
            // Reassigning the value scrolls the newly built buttons to the held start time.
            StartTime = startTime;
            if (clearSelection)
            {
                ClearSelectionPeriod();
            }
            else
            {
                ShowStatus();
            }
        }

        public void ClearSelectionPeriod()
        {
            selectionPeriod = new List<DateTime>();
            ShowStatus();
            SelectedTimeBlockCleared?.Invoke();
        }

        /// <summary>
        /// A start begins a new period; an end closes it and reports it.
        /// </summary>
        public void AddSelectionPeriodTime(DateTime time, bool isEnd)
        {
            if (!isEnd)
            {
                selectionPeriod = new List<DateTime> { time };
                return;
            }
            // An end with no start yet makes a zero-length period from time to time.
            selectionPeriod = new List<DateTime> { selectionPeriod.Count > 0 ? selectionPeriod[0] : time, time };
            UpdateSelectionStatus();
        }

        public void UpdateSelectionStatus()
        {
            ShowStatus();
            if (selectionPeriod.Count == 2)
            {
                SelectedTimeBlockChanged?.Invoke(selectionPeriod[0], selectionPeriod[1]);
            }
        }

        /// <summary>
        /// Selects the period when it is neither past nor over another meeting's appointment. An
        /// empty meetingNumber counts every appointment; an edited meeting's own is passed over.
        /// </summary>
        public InvalidTimeBlockEnum SetSelectStartTime(DateTime start, int hours, int minutes, string meetingNumber)
        {
            // Example: a start of 14:00 with hours 1 and minutes 30 gives an end of 15:30.
            var end = start.AddMinutes((hours * 60) + minutes);
            if (start < DateTime.Now)
            {
                return InvalidTimeBlockEnum.BeforeNow;
            }
            // Half-open overlap test: a meeting ending at 10:00 does not block a period starting
            // at 10:00. An appointment whose MeetingNumber equals a non-empty meetingNumber is
            // skipped.
            if (appointmentList != null && appointmentList.Any(a => (string.IsNullOrEmpty(meetingNumber) || a.MeetingNumber != meetingNumber) && a.StartTime < end && start < a.EndTime))
            {
                return InvalidTimeBlockEnum.Occupied;
            }
            // A valid period is drawn but not reported; the caller must call UpdateSelectionStatus
            // to raise SelectedTimeBlockChanged.
            selectionPeriod = new List<DateTime> { start, end };
            ShowStatus();
            return InvalidTimeBlockEnum.Valid;
        }

        private bool IsSelected(DateTime block)
        {
            // A block counts as selected when it overlaps the period at all. Example: 10:15 to
            // 10:45 lights both the 10:00 and the 10:30 blocks.
            return selectionPeriod.Count == 2 && block < selectionPeriod[1] && selectionPeriod[0] < block.AddMinutes(BlockMinutes);
        }

        private bool IsOccupied(DateTime block)
        {
            // Uses the same half-open overlap but ignores meeting numbers, so an edited meeting's
            // own appointment still shows as occupied.
            return appointmentList != null && appointmentList.Any(a => block < a.EndTime && a.StartTime < block.AddMinutes(BlockMinutes));
        }

        private void ShowStatus()
        {
            foreach (Button button in blockPanel.Children)
            {
                var block = (DateTime)button.Tag;
                button.Background = IsSelected(block) ? Brushes.LightSkyBlue
                    : IsOccupied(block) ? Brushes.Salmon
                    : block < DateTime.Now ? Brushes.Gainsboro
                    : Brushes.White;
            }
        }

        /// <summary>
        /// A free block starts a period or extends the one it adjoins; a selected block clears it.
        /// </summary>
        private void block_Click(object sender, RoutedEventArgs e)
        {
            var block = (DateTime)((Button)sender).Tag;
            var blockEnd = block.AddMinutes(BlockMinutes);
            // Checked first, so clicking any selected block, even a past one, clears the whole
            // period.
            if (IsSelected(block))
            {
                ClearSelectionPeriod();
                return;
            }
            if (IsOccupied(block) || block < DateTime.Now)
            {
                return;
            }
            // A block just before the period extends it backwards: clicking 9:30 against 10:00 to
            // 11:00 gives 9:30 to 11:00.
            if (selectionPeriod.Count == 2 && blockEnd == selectionPeriod[0])
            {
                selectionPeriod = new List<DateTime> { block, selectionPeriod[1] };
            }
            else if (selectionPeriod.Count == 2 && block == selectionPeriod[1])
            {
                // A block just after the period extends it forwards: clicking 11:00 against 10:00
                // to 11:00 gives 10:00 to 11:30.
                selectionPeriod = new List<DateTime> { selectionPeriod[0], blockEnd };
            }
            else
            {
                // Any other free block starts a fresh one-block period and drops the old one.
                selectionPeriod = new List<DateTime> { block, blockEnd };
            }
            UpdateSelectionStatus();
        }

        private void timeScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ParentScroll != null)
            {
                // Hands the wheel to the page's vertical scroll so the timeline does not swallow
                // it. Delta is a positive value when the wheel turns up, so the page scrolls up.
                ParentScroll.ScrollToVerticalOffset(ParentScroll.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }
    }
}
