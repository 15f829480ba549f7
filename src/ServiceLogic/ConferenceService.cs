using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SydaTia.Models.Response;
using SydaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;

namespace SydaTia.ServiceLogic
{
    /// <summary>
    /// The conference server's calls: JSON over HTTP, each request carrying the user of the launch
    /// link. The calls block, as their callers expect an answer in the same call.
    /// </summary>
    public class ConferenceService
    {
        private readonly HttpClient client;
        private readonly ProtocalModel user;

        public ConferenceService(string serverUrl, ProtocalModel user)
        {
            client = new HttpClient { BaseAddress = new Uri(serverUrl) };
            this.user = user;
        }

        public void DisplaySystemTimeZoneDialog()
        {
            Process.Start("control.exe", "timedate.cpl");
        }

        public AccountResult GetAccount()
        {
            return Post<AccountResult>("api/account", new { });
        }

        public RoomNumPartiesResult GetRoomNumParties()
        {
            return Post<RoomNumPartiesResult>("api/roomNumParties", new { });
        }

        public List<MeetingDataModel> GetConfsByLoginNameAndTime(DateTime start, DateTime end)
        {
            return Post<List<MeetingDataModel>>("api/confsByLoginNameAndTime", new { Start = start, End = end });
        }

        public List<MeetingDataModel> GetRoomConfs(string roomId, DateTime date)
        {
            return Post<List<MeetingDataModel>>("api/roomConfs", new { RoomId = roomId, Date = date });
        }

        /// <summary>
        /// The shared rooms with their meetings of the day. A startTime of DateTime.MinValue or a
        /// duration under 1 leaves out the free-period filter; numParties under 1 the seat filter.
        /// </summary>
        public List<MeetingRoom> SearchMeetingRooms(DateTime date, DateTime startTime, int duration, int numParties)
        {
            return Post<List<MeetingRoom>>("api/searchRooms", new { Date = date, StartTime = startTime, Duration = duration, NumParties = numParties });
        }

        public bool ConfReservation(AppointmentDetails confInfo, ref string meetingId, out string msg)
        {
            return Reserve("api/confReservation", confInfo, ref meetingId, out msg);
        }

        public bool ShareUserconfReservation(AppointmentDetails confInfo, ref string meetingId, out string msg)
        {
            return Reserve("api/shareConfReservation", confInfo, ref meetingId, out msg);
        }

        public bool ConfModify(AppointmentDetails confInfo)
        {
            return Post<JObject>("api/confModify", new { Conf = confInfo }).Value<string>("Code") == "200";
        }

        public bool ShareconfModify(AppointmentDetails confInfo)
        {
            return Post<JObject>("api/shareConfModify", new { Conf = confInfo }).Value<string>("Code") == "200";
        }

        /// <summary>
        /// msg is the server's code: "200" booked, "202" the room is booked in that period.
        /// </summary>
        private bool Reserve(string action, AppointmentDetails confInfo, ref string meetingId, out string msg)
        {
            var result = Post<JObject>(action, new { Conf = confInfo });
            msg = result.Value<string>("Code");
            if (msg != "200")
            {
                return false;
            }
            meetingId = result.Value<string>("MeetingNumber");
            return true;
        }

        private T Post<T>(string action, object arguments)
        {
            var body = JObject.FromObject(arguments);
            body["UID"] = user.UID;
            body["Token"] = user.Token;
            body["SiteSign"] = user.SiteSign;
            var response = client.PostAsync(action, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
