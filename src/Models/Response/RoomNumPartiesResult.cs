/*
 * Party sizes returned by ConferenceService.GetRoomNumParties.
 */
using System.Collections.Generic;

namespace SydaTia.Models.Response
{
    public class RoomNumPartiesResult
    {
        public List<int> NumParties { get; set; }
    }
}
