using SydaTia.Models.Response;
using SydaTia.ServiceLogic;
using SydaTia.ViewModels;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Threading;

namespace SydaTia
{
    public partial class App : Application
    {
        public static ConferenceService ConferenceService { get; private set; }

        public static AccountType AccountType { get; private set; }

        /// <summary>
        /// The exclusive account's room; null for a shared account.
        /// </summary>
        public static MeetingRoom PrivateMeetingRoom { get; private set; }

        public static string NickName { get; private set; }

        /// <summary>
        /// The day of the given time, at 00:00.
        /// </summary>
        public static DateTime GetMeetingBaseDate(DateTime time)
        {
            return time.Date;
        }

        /// <summary>
        /// The program is opened by its launch link (args[0]), which names the user. Either
        /// ProtocalType opens the main window: this program has no meeting screen.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var protocal = ProtocalModel.Parse(e.Args.Length > 0 ? e.Args[0] : "");
            NickName = protocal.UName;
            ConferenceService = new ConferenceService(ConfigurationManager.AppSettings["ServerUrl"], protocal);
            var account = ConferenceService.GetAccount();
            AccountType = account.AccountType;
            PrivateMeetingRoom = account.PrivateMeetingRoom;
            new MainWindow().Show();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is RalbeVikUIBizException)
            {
                MessageBox.Show(e.Exception.Message);
                e.Handled = true;
            }
        }
    }
}
