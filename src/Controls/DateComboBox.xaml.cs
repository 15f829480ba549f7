/*
 * Fills a combo box with 366 days from the start date's midnight, each item tagged with its
 * DateTime. SetStartDate and SetDate change the selection silently. Only a pick by hand raises
 * SelectedDateChanged, with the picked day plus the time of day held in selectedDate.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// Offers a year of days from its start date. A day picked by hand keeps the time of day that
    /// SetDate gave.
    /// </summary>
    public partial class DateComboBox : UserControl
    {
        private const int DaysOffered = 366;
        private bool raiseEvent = true;
        private DateTime startDate;
        private DateTime selectedDate;

        public event Action<DateTime> SelectedDateChanged;

        public DateComboBox()
        {
            InitializeComponent();
            SetStartDate(DateTime.Now);
        }

        public void SetStartDate(DateTime date)
        {
            // The same day as before keeps the list, so a call that only changes the time of day
            // rebuilds nothing.
            if (date.Date == startDate)
            {
                return;
            }
            startDate = date.Date;
            // Clearing and refilling the items can fire SelectionChanged, which must not reach
            // listeners.
            raiseEvent = false;
            dateList.Items.Clear();
            for (int i = 0; i < DaysOffered; i++)
            {
                dateList.Items.Add(new ComboBoxItem { Content = startDate.AddDays(i).ToString("d"), Tag = startDate.AddDays(i) });
            }
            raiseEvent = true;
            // Reselects the held date in the new list; a date outside it matches no item, so
            // nothing is selected.
            SetDate(selectedDate);
        }

        public void SetDate(DateTime date)
        {
            selectedDate = date;
            raiseEvent = false;
            dateList.SelectedItem = dateList.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (DateTime)i.Tag == date.Date);
            raiseEvent = true;
        }

        private void dateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (raiseEvent && dateList.SelectedItem is ComboBoxItem item)
            {
                // Example: SetDate gave the 3rd at 10:30, so picking the 5th gives the 5th at
                // 10:30.
                selectedDate = (DateTime)item.Tag + selectedDate.TimeOfDay;
                SelectedDateChanged?.Invoke(selectedDate);
            }
        }
    }
}
