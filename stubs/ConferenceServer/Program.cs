// Stand-in for the conference server, which can't be had here. An ASP.NET Core minimal API that
// keeps everything in memory: a few shared rooms, one user of each account type (the exclusive one
// with a private room), and the meetings booked through it. Every call is a POST whose JSON body
// carries the user's UID, Token and SiteSign; an unknown user gets 401.
ConferenceServer.StubServer.Create(args).Run();

namespace ConferenceServer
{
    public static class StubServer
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var store = new Store();
            Map(app, store, "account", (user, request) => new
            {
                AccountType = user.PrivateRoom == null ? "Shared" : "Exclusive",
                PrivateMeetingRoom = user.PrivateRoom == null ? null : store.RoomWithMeetings(user.PrivateRoom, DateTime.Today)
            });
            Map(app, store, "roomNumParties", (user, request) => new
            {
                NumParties = store.SharedRooms.Select(r => r.SeatNumber).Distinct().OrderBy(n => n).ToList()
            });
            Map(app, store, "confsByLoginNameAndTime", (user, request) => store.Meetings
                .Where(m => m.OwnerUID == user.UID && m.StartTime >= request.Start && m.StartTime <= request.End)
                .OrderBy(m => m.StartTime).Select(store.ToMeetingData).ToList());
            Map(app, store, "roomConfs", (user, request) => store.MeetingsOfDay(request.RoomId, request.Date)
                .Select(m => new { m.StartTime, Duration = (int)(m.EndTime - m.StartTime).TotalMinutes, m.ConfName }).ToList());
            Map(app, store, "searchRooms", (user, request) => store.SharedRooms
                .Where(r => request.NumParties < 1 || r.SeatNumber >= request.NumParties)
                .Where(r => request.StartTime == DateTime.MinValue || request.Duration < 1
                    || store.IsFree(r.ID, request.StartTime, request.StartTime.AddMinutes(request.Duration), null))
                .Select(r => store.RoomWithMeetings(r, request.Date)).ToList());
            Map(app, store, "confReservation", (user, request) => store.Reserve(user, request.Conf, user.PrivateRoom));
            Map(app, store, "shareConfReservation", (user, request) =>
                store.Reserve(user, request.Conf, store.SharedRooms.FirstOrDefault(r => r.ID == request.Conf.RoomId)));
            Map(app, store, "confModify", (user, request) => store.Modify(user, request.Conf));
            Map(app, store, "shareConfModify", (user, request) => store.Modify(user, request.Conf));
            return app;
        }

        private static void Map(WebApplication app, Store store, string action, Func<User, Request, object> handle)
        {
            app.MapPost("/api/" + action, (Request request) =>
            {
                var user = store.Users.FirstOrDefault(u => u.UID == request.UID && u.Token == request.Token && u.SiteSign == request.SiteSign);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                lock (store)
                {
                    return Results.Json(handle(user, request));
                }
            });
        }
    }

    public class Request
    {
        public string UID { get; set; }
        public string Token { get; set; }
        public string SiteSign { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime Date { get; set; }
        public DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public int NumParties { get; set; }
        public int RoomId { get; set; }
        public Meeting Conf { get; set; }
    }

    public class Meeting
    {
        public string MeetingNumber { get; set; }
        public string ConfName { get; set; }
        public string HostKey { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int RoomId { get; set; }
        public bool IsCycle { get; set; }
        public bool HostVideo { get; set; }
        public bool AttendeeVideo { get; set; }
        public bool JoinBeforeHost { get; set; }
        public string OwnerUID { get; set; }
        public string TToken { get; set; }
    }

    public record Room(int ID, string Name, int SeatNumber);

    public record User(string UID, string Token, string SiteSign, string Name, Room PrivateRoom);

    public class Store
    {
        public readonly List<Room> SharedRooms = new() { new(1, "Room A", 6), new(2, "Room B", 10), new(3, "Room C", 20) };
        public readonly List<User> Users;
        public readonly List<Meeting> Meetings = new();
        private int nextMeetingNumber = 8000001;

        public Store()
        {
            Users = new()
            {
                new("2001", "shared-token", "demo", "Shared user", null),
                new("1001", "exclusive-token", "demo", "Exclusive user", new(100, "Private room", 8)),
            };
        }

        public IEnumerable<Meeting> MeetingsOfDay(int roomId, DateTime date) =>
            Meetings.Where(m => m.RoomId == roomId && m.StartTime.Date == date.Date).OrderBy(m => m.StartTime);

        public bool IsFree(int roomId, DateTime start, DateTime end, string exceptMeetingNumber) =>
            !Meetings.Any(m => m.RoomId == roomId && m.MeetingNumber != exceptMeetingNumber && m.StartTime < end && start < m.EndTime);

        public object RoomWithMeetings(Room room, DateTime date) => new
        {
            room.ID,
            room.Name,
            room.SeatNumber,
            AppointmentList = MeetingsOfDay(room.ID, date).Select(m => new { m.StartTime, m.EndTime, m.ConfName }).ToList()
        };

        public object ToMeetingData(Meeting m)
        {
            var room = SharedRooms.Concat(Users.Select(u => u.PrivateRoom)).First(r => r != null && r.ID == m.RoomId);
            return new
            {
                m.StartTime,
                Duration = (int)(m.EndTime - m.StartTime).TotalMinutes,
                m.MeetingNumber,
                m.ConfName,
                HostName = Users.First(u => u.UID == m.OwnerUID).Name,
                m.TToken,
                TUserID = m.OwnerUID,
                m.HostKey,
                m.IsCycle,
                m.HostVideo,
                m.AttendeeVideo,
                m.JoinBeforeHost,
                m.RoomId,
                RoomName = room.Name,
                room.SeatNumber
            };
        }

        public object Reserve(User user, Meeting conf, Room room)
        {
            if (room == null || conf.EndTime <= conf.StartTime)
            {
                return new { Code = "400" };
            }
            if (!IsFree(room.ID, conf.StartTime, conf.EndTime, null))
            {
                return new { Code = "202" };
            }
            conf.RoomId = room.ID;
            conf.OwnerUID = user.UID;
            conf.MeetingNumber = (nextMeetingNumber++).ToString();
            conf.TToken = Guid.NewGuid().ToString("N");
            Meetings.Add(conf);
            return new { Code = "200", conf.MeetingNumber };
        }

        public object Modify(User user, Meeting conf)
        {
            var meeting = Meetings.FirstOrDefault(m => m.MeetingNumber == conf.MeetingNumber && m.OwnerUID == user.UID);
            if (meeting == null || conf.EndTime <= conf.StartTime)
            {
                return new { Code = "400" };
            }
            if (!IsFree(meeting.RoomId, conf.StartTime, conf.EndTime, meeting.MeetingNumber))
            {
                return new { Code = "202" };
            }
            meeting.ConfName = conf.ConfName;
            meeting.HostKey = conf.HostKey;
            meeting.StartTime = conf.StartTime;
            meeting.EndTime = conf.EndTime;
            meeting.IsCycle = conf.IsCycle;
            meeting.HostVideo = conf.HostVideo;
            meeting.AttendeeVideo = conf.AttendeeVideo;
            meeting.JoinBeforeHost = conf.JoinBeforeHost;
            return new { Code = "200" };
        }
    }
}
