/*
 * Runs the app's ConferenceService against the in-memory stub conference server, which
 * StubServerFixture starts once for the whole class. Two services come from launch links that
 * match the stub's two users: the exclusive user, who owns private room 100, and the shared user.
 * xUnit shares the fixture, and with it the server's store, across all tests of the class, so
 * bookings made in one test stay for the others. Each test books in its own month of 2031, so its
 * checks don't see meetings booked by the other tests.
 */
using ConferenceServer;
using Microsoft.AspNetCore.Builder;
using SydaTia.Models.Response;
using SydaTia.ServiceLogic;
using SydaTia.ViewModels;
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace SydaTia.Tests
{
    /// <summary>
    /// Starts the stand-in conference server on a free loopback port for the tests of one class.
    /// </summary>
    public class StubServerFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and the actual address is read from server.Urls
        /// once the server has started.
        /// </summary>
        private readonly WebApplication server = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0" });

        public StubServerFixture()
        {
            // Fixture constructors can't be async, so this blocks until the server listens, before
            // any test asks for a service.
            server.StartAsync().Wait();
        }

        /// <summary>
        /// The service as the program makes it at its start: from the launch link's user.
        /// </summary>
        public ConferenceService ServiceFor(string launchLink)
        {
            return new ConferenceService(server.Urls.First() + "/", ProtocalModel.Parse(launchLink));
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
        }
    }

    public class ConferenceServiceTests : IClassFixture<StubServerFixture>
    {
        /// <summary>
        /// The UID, Token and SiteSign match the stub's exclusive user. UName is percent-encoded,
        /// and parsing is expected to decode it to Ann Lee.
        /// </summary>
        private const string ExclusiveLink = "sydatia://start?UID=1001&UName=Ann%20Lee&Token=exclusive-token&SiteSign=demo&ProtocalType=-1";
        private const string SharedLink = "sydatia://start?UID=2001&UName=Bo&Token=shared-token&SiteSign=demo&ProtocalType=-1";
        private readonly StubServerFixture fixture;
        private readonly ConferenceService exclusive;
        private readonly ConferenceService shared;

        public ConferenceServiceTests(StubServerFixture fixture)
        {
            this.fixture = fixture;
            exclusive = fixture.ServiceFor(ExclusiveLink);
            shared = fixture.ServiceFor(SharedLink);
        }

        /// <summary>
        /// A start of 10:00 with 60 minutes gives an EndTime of 11:00. Private bookings pass roomId
        /// 0 because the stub puts them in the user's own room, which is why that meeting later
        /// reports room 100.
        /// </summary>
        private static AppointmentDetails Details(DateTime start, int minutes, int roomId)
        {
            return new AppointmentDetails { ConfName = "Review", StartTime = start, EndTime = start.AddMinutes(minutes), RoomId = roomId };
        }

        [Fact]
        public void Start_TakesTheUserFromTheLaunchLinkAndTheAccountFromTheServer()
        {
            var link = ProtocalModel.Parse(ExclusiveLink);
            Assert.Equal("Ann Lee", link.UName);
            Assert.Equal(-1, link.ProtocalType);

            var account = exclusive.GetAccount();
            Assert.Equal(AccountType.Exclusive, account.AccountType);
            Assert.Equal(100, account.PrivateMeetingRoom.ID);
            Assert.Equal(AccountType.Shared, shared.GetAccount().AccountType);
            Assert.Null(shared.GetAccount().PrivateMeetingRoom);

            // With only the token changed, the stub finds no user and answers 401, which the test
            // expects to surface as an HttpRequestException.
            var forged = fixture.ServiceFor(ExclusiveLink.Replace("exclusive-token", "forged"));
            Assert.ThrowsAny<HttpRequestException>(() => forged.GetAccount());
        }

        [Fact]
        public void PrivateBooking_IsAmongTheUsersMeetingsOfTheMonth()
        {
            var start = new DateTime(2031, 3, 10, 10, 0, 0);
            string meetingId = "";
            Assert.True(exclusive.ConfReservation(Details(start, 60, 0), ref meetingId, out var msg));
            Assert.Equal("200", msg);

            var meeting = Assert.Single(exclusive.GetConfsByLoginNameAndTime(new DateTime(2031, 3, 1), new DateTime(2031, 3, 31, 23, 59, 59)));
            Assert.Equal(meetingId, meeting.MeetingNumber);
            Assert.Equal(start, meeting.StartTime);
            Assert.Equal(60, meeting.Duration);
            Assert.Equal(100, meeting.RoomId);
            // The stub lists only the caller's own meetings.
            Assert.Empty(shared.GetConfsByLoginNameAndTime(new DateTime(2031, 3, 1), new DateTime(2031, 3, 31, 23, 59, 59)));
        }

        [Fact]
        public void SharedBooking_OverTheSameRoomAndPeriod_IsRefusedWith202()
        {
            var start = new DateTime(2031, 4, 10, 14, 0, 0);
            string first = "";
            Assert.True(shared.ShareUserconfReservation(Details(start, 60, 2), ref first, out _));

            string second = "";
            // 14:30 to 15:30 overlaps the 14:00 to 15:00 booking in room 2, since each starts
            // before the other ends, so 202 comes back and second stays empty.
            Assert.False(shared.ShareUserconfReservation(Details(start.AddMinutes(30), 60, 2), ref second, out var msg));
            Assert.Equal("202", msg);
            Assert.Equal("", second);
            // The period that ends as the booking starts, and another room, are free.
            Assert.True(shared.ShareUserconfReservation(Details(start.AddMinutes(-60), 60, 2), ref second, out _));
            Assert.True(shared.ShareUserconfReservation(Details(start, 60, 3), ref second, out _));
        }

        [Fact]
        public void ModifiedMeeting_IsSeenAtItsNewTimeInTheRoomsDay()
        {
            var day = new DateTime(2031, 5, 10);
            var details = Details(day.AddHours(9), 60, 3);
            string meetingId = "";
            Assert.True(shared.ShareUserconfReservation(details, ref meetingId, out _));

            details.MeetingNumber = meetingId;
            details.StartTime = day.AddHours(12);
            details.EndTime = day.AddHours(13.5);
            Assert.True(shared.ShareconfModify(details));

            // The meeting now runs 12:00 to 13:30, so the room's day shows one meeting of 90
            // minutes.
            var meeting = Assert.Single(shared.GetRoomConfs("3", day));
            Assert.Equal(day.AddHours(12), meeting.StartTime);
            Assert.Equal(90, meeting.Duration);
            // No meeting has number 0, so the stub finds nothing to change and refuses with 400.
            details.MeetingNumber = "0";
            Assert.False(shared.ShareconfModify(details));
        }

        [Fact]
        public void RoomSearch_KeepsRoomsWithTheSeatsAndAFreePeriod()
        {
            var day = new DateTime(2031, 6, 10);
            string meetingId = "";
            Assert.True(shared.ShareUserconfReservation(Details(day.AddHours(10), 60, 2), ref meetingId, out _));

            // Room 2 is busy from 10:00 to 11:00. For 8 seats from 10:30 for 60 minutes, room 1
            // has too few seats and room 2 overlaps. From 11:00, room 2 is free again because its
            // booking ends exactly then.
            var rooms = shared.SearchMeetingRooms(day, day.AddHours(10.5), 60, 8);
            Assert.Equal(new[] { 3 }, rooms.Select(r => r.ID));
            Assert.Equal(new[] { 2, 3 }, shared.SearchMeetingRooms(day, day.AddHours(11), 60, 8).Select(r => r.ID));

            // With a MinValue start and -1 for duration and parties, the stub skips both filters
            // and returns every shared room. The stub compares dates only, so the 9:00 hour
            // doesn't matter, and all[1], which is room 2, shows the 10:00 to 11:00 booking.
            var all = shared.SearchMeetingRooms(day.AddHours(9), DateTime.MinValue, -1, -1);
            Assert.Equal(new[] { 1, 2, 3 }, all.Select(r => r.ID));
            Assert.Equal(day.AddHours(11), Assert.Single(all[1].AppointmentList).EndTime);
        }

        [Fact]
        public void SeatCounts_AreTheSharedRoomsOnes()
        {
            // The private room's 8 seats are not among the shared rooms' counts.
            Assert.Equal(new[] { 6, 10, 20 }, shared.GetRoomNumParties().NumParties);
        }
    }
}
