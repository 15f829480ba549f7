/*
 * Edits the hour and minute of a DateTime in a text box and applies the text on Enter or when
 * focus leaves. Unparsable text restores the last good time. A changed time keeps the date of
 * selectedTime and raises SelectedTimeChanged, while SetTime changes it silently.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydaTia.Controls
{
    /// <summary>
    /// A time of day typed as HH:mm. SelectedTime keeps the date that SetTime gave it.
    /// </summary>
    public partial class TimeInputControl : UserControl
    {
        private DateTime selectedTime = DateTime.Now;

        public event Action<DateTime> SelectedTimeChanged;

        public TimeInputControl()
        {
            InitializeComponent();
            SetTime(selectedTime);
        }

        public DateTime SelectedTime
        {
            get { return selectedTime; }
        }

        public void SetTime(DateTime time)
        {
            selectedTime = time;
            timeText.Text = time.ToString("HH:mm");
        }

        private void timeText_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyText();
        }

        private void timeText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyText();
            }
        }

        /// <summary>
        /// Text that is no time puts the last time back.
        /// </summary>
        private void ApplyText()
        {
            DateTime typed;
            // H:mm accepts both 9:05 and 09:05. Text such as 24:00 or 9:5 fails and puts the old
            // time back.
            if (!DateTime.TryParseExact(timeText.Text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out typed))
            {
                SetTime(selectedTime);
                return;
            }
            // Only a real change raises the event, so pressing Enter and then losing focus reports
            // the change once.
            if (typed.Hour != selectedTime.Hour || typed.Minute != selectedTime.Minute)
            {
                SetTime(selectedTime.Date + typed.TimeOfDay);
                SelectedTimeChanged?.Invoke(selectedTime);
            }
        }
    }
}
