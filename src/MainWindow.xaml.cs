/*
 * Shows one of two pages by menu index, collapsing the other, and calls Init on the page each time
 * it is selected. The pages reach the window through their Tag for the loading box, messages and
 * invitation state. The invitation text is built from the invite properties and App.NickName
 * through the invitation_text resource. It then goes to the clipboard, a message box or a mailto
 * link depending on InvitationType.
 */
using SydaTia.Controls;
using SydaTia.Models.Response;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace SydaTia
{
    /// <summary>
    /// The menu and its pages: 0 the user's coming meetings, 1 the booking screen.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Page i is shown by menu item i. Each page must implement IControlBase for the cast in
        /// the selection handler.
        /// </summary>
        private readonly UserControl[] pages;
        private InvitationType invitationType;

        public MainWindow()
        {
            InitializeComponent();
            pages = new UserControl[] { meetingListPage, appointmentPage };
            foreach (var page in pages)
            {
                page.Tag = this;
            }
            firstLevelMenu.SelectedMenuItemIndex = 0;
        }

        public string InviteMeetingNumber { get; set; }

        public string InviteMeetingName { get; set; }

        public DateTime InviteMeetingStartTime { get; set; }

        /// <summary>
        /// Minutes.
        /// </summary>
        public int InviteMeetingDuration { get; set; }

        public bool IsStartMail { get; set; }

        /// <summary>
        /// Mail set while IsStartMail is true opens the mail client with the invitation.
        /// </summary>
        public InvitationType InvitationType
        {
            get { return invitationType; }
            set
            {
                invitationType = value;
                if (value == InvitationType.Mail && IsStartMail)
                {
                    // The link is built at the moment InvitationType is set, so the invite fields
                    // must be set before it. Escaping keeps spaces and ampersands in the name and
                    // text intact inside the link.
                    Process.Start("mailto:?subject=" + Uri.EscapeDataString(InviteMeetingName) + "&body=" + Uri.EscapeDataString(InvitationText()));
                }
            }
        }

        public void ShowInviteBox()
        {
            var text = InvitationText();
            // Only CopyOnly puts the text on the clipboard; the box is shown for every type.
            if (InvitationType == InvitationType.CopyOnly)
            {
                Clipboard.SetText(text);
            }
            MessageBox.Show(this, text, (string)FindResource("invitation_title"));
        }

        public void ShowLoadingBox()
        {
            loadingBox.Visibility = Visibility.Visible;
        }

        public void HideLoadingBox()
        {
            loadingBox.Visibility = Visibility.Collapsed;
        }

        public void ShowMessageBox(string message)
        {
            MessageBox.Show(this, message);
        }

        private string InvitationText()
        {
            return string.Format((string)FindResource("invitation_text"), App.NickName, InviteMeetingName, InviteMeetingStartTime, InviteMeetingDuration, InviteMeetingNumber);
        }

        private void firstLevelMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = firstLevelMenu.SelectedMenuItemIndex;
            // SelectedIndex is -1 when nothing is selected, and the pages then stay as they are.
            if (index < 0)
            {
                return;
            }
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
            }
            ((IControlBase)pages[index]).Init();
        }
    }
}
