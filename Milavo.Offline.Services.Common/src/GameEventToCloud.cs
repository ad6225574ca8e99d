/*
 * Plain settable data object holding one game event's identifiers, creation time, score and
 * duration.
 */
namespace Milavo.Offline.Services.Common
{
    public class GameEventToCloud
    {
        public Guid uid { get; set; }
        public int unitID { get; set; }
        public Guid userUid { get; set; }
        public DateTime created { get; set; }
        public int score { get; set; }
        public int duration { get; set; }
    }
}
