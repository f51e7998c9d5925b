// Stand-ins for the maker's ClientSDK.Renrevel leaderboard types (outside library, not to be had): scores reported to a
// board and the boards read back.
namespace ClientSDK.Renrevel
{
    public enum LeaderboardFilter
    {
        ALL,
        FRIENDS
    }

    public class LeaderboardEntry<T>
    {
        public string Name;
        public int Score;
        public T Data;
    }

    public class LeaderboardScore
    {
        public string AccountId;
        public string Name;
        public int Score;
    }

    public class Leaderboard
    {
        public string Name;
        public LeaderboardScore[] Scores;
    }
}
