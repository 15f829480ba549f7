/*
 * Wraps a combo box whose items carry an int in Tag, so the shown text and the number can differ.
 * SelectItemIndex and SetNumber change the selection silently, and only a pick by hand raises
 * SelectedNumberChanged.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace SydaTia.Controls
{
    public partial class NumberComboBoxControl : UserControl
    {
        private bool raiseEvent = true;
        private int selectedNumber;

        public event Action<int> SelectedNumberChanged;

        public NumberComboBoxControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A number set by SetNumber that no item holds (a duration of 24 hours, say) is kept, and
        /// the box shows no item.
        /// </summary>
        public int SelectedNumber
        {
            get { return selectedNumber; }
        }

        public void AddItem(int value)
        {
            AddItem(value, value);
        }

        public void AddItem(object text, int value)
        {
            numberList.Items.Add(new ComboBoxItem { Content = text, Tag = value });
        }

        public void SelectItemIndex(int index)
        {
            SetWithoutEvent(() => numberList.SelectedIndex = index);
        }

        public void SetNumber(int number)
        {
            SetWithoutEvent(() => numberList.SelectedItem = numberList.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (int)i.Tag == number));
            // Assigned last, so SelectedNumber holds the number even when no item matched and the
            // box shows none.
            selectedNumber = number;
        }

        private void SetWithoutEvent(Action set)
        {
            raiseEvent = false;
            set();
            raiseEvent = true;
        }

        private void numberList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (numberList.SelectedItem is ComboBoxItem item)
            {
                // Updated before the raiseEvent check, so a silent SelectItemIndex still changes
                // SelectedNumber.
                selectedNumber = (int)item.Tag;
                if (raiseEvent)
                {
                    SelectedNumberChanged?.Invoke(selectedNumber);
                }
            }
        }
    }
}
