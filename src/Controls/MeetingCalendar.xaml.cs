/*
 * Draws a grid of day buttons for the month of SelectedDate, rebuilding every button when the date
 * or AppointmentDates is replaced. Picking a day raises SelectedDateChanged, and the month arrows
 * raise CalendarDateChanged. SetSelectedDateByOtherEvent raises CalendarDateChangedByOther, and
 * ResetSelectedDateWithoutEvent raises nothing. Every path stores the date and redraws through
 * ResetSelectedDateWithoutEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SydaTia.Controls
{
    /// <summary>
    /// One month of days. The days of AppointmentDates are shown in bold and red, the selected day
    /// on blue.
    /// </summary>
    public partial class MeetingCalendar : UserControl
    {
        private DateTime selectedDate = DateTime.Now;
        private ObservableCollection<DateTime> appointmentDates = new ObservableCollection<DateTime>();

        public event Action<DateTime> SelectedDateChanged;
        public event Action CalendarDateChanged;
        public event Action CalendarDateChangedByOther;

        public MeetingCalendar()
        {
            InitializeComponent();
            ShowMonth();
        }

        /// <summary>
        /// Keeps the time of day that it was given; a day picked by hand keeps the last time.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return selectedDate; }
        }

        public ObservableCollection<DateTime> AppointmentDates
        {
            get { return appointmentDates; }
            set
            {
                // Replacing the collection redraws. Adding to the same collection does not, since
                // nothing here listens to its changes.
                appointmentDates = value;
                ShowMonth();
            }
        }

        public void SetSelectedDate(DateTime date)
        {
            ResetSelectedDateWithoutEvent(date);
            SelectedDateChanged?.Invoke(date);
        }

        public void SetSelectedDateByOtherEvent(DateTime date)
        {
            ResetSelectedDateWithoutEvent(date);
            CalendarDateChangedByOther?.Invoke();
        }

        public void ResetSelectedDateWithoutEvent(DateTime date)
        {
            selectedDate = date;
            ShowMonth();
        }

        private void ShowMonth()
        {
            var firstDay = new DateTime(selectedDate.Year, selectedDate.Month, 1);
            monthText.Text = firstDay.ToString("Y");
            dayGrid.Children.Clear();
            // Steps back to the Sunday on or before the 1st. A month starting on a Wednesday
            // (DayOfWeek 3) begins the grid three days earlier.
            var day = firstDay.AddDays(-(int)firstDay.DayOfWeek);
            // 42 days, six weeks, cover every month, whatever weekday it starts on.
            for (int i = 0; i < 42; i++, day = day.AddDays(1))
            {
                var button = new Button { Content = day.Day, Tag = day, Height = 28, Background = Brushes.White, BorderThickness = new Thickness(0) };
                if (day.Month != firstDay.Month)
                {
                    button.Foreground = Brushes.Gray;
                }
                // Contains compares whole DateTime values, so only entries at midnight mark a day.
                if (appointmentDates != null && appointmentDates.Contains(day))
                {
                    button.FontWeight = FontWeights.Bold;
                    button.Foreground = Brushes.OrangeRed;
                }
                if (day == selectedDate.Date)
                {
                    button.Background = Brushes.LightSkyBlue;
                }
                button.Click += day_Click;
                dayGrid.Children.Add(button);
            }
        }

        private void day_Click(object sender, RoutedEventArgs e)
        {
            // Example: with the 3rd at 10:30 selected, clicking the 20th selects the 20th at
            // 10:30.
            SetSelectedDate((DateTime)((Button)sender).Tag + selectedDate.TimeOfDay);
        }

        private void previousMonth_Click(object sender, RoutedEventArgs e)
        {
            ChangeMonth(-1);
        }

        private void nextMonth_Click(object sender, RoutedEventArgs e)
        {
            ChangeMonth(1);
        }

        private void ChangeMonth(int months)
        {
            // AddMonths clamps the day: January 31 plus one month gives the last day of February,
            // and the selection moves with the shown month.
            ResetSelectedDateWithoutEvent(selectedDate.AddMonths(months));
            CalendarDateChanged?.Invoke();
        }
    }
}
