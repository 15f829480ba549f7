using System.Windows.Controls;

namespace SydaTia.Controls
{
    /// <summary>
    /// The main window's menu: item i shows page i.
    /// </summary>
    public class MenuControl : ListBox
    {
        public int SelectedMenuItemIndex
        {
            get { return SelectedIndex; }
            set { SelectedIndex = value; }
        }
    }
}
