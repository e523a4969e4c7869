// Stand-in for the GameUp online service, not the service: an in-process server that keeps its data
// in memory for the process and calls back at once, with only the calls the game makes. Every call
// is refused while no API key is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameUp
{
  public static class Client
  {
    public static string ApiKey;
    internal static readonly Dictionary<string, string> s_Sessions = new Dictionary<string, string>();
    internal static readonly Dictionary<string, string> s_Storage = new Dictionary<string, string>();
    internal static readonly Dictionary<string, Dictionary<string, int>> s_Leaderboards = new Dictionary<string, Dictionary<string, int>>();
    internal static readonly Dictionary<string, HashSet<string>> s_Unlocked = new Dictionary<string, HashSet<string>>();

    internal static bool Refused(Action<int, string> error)
    {
      if (!string.IsNullOrEmpty(ApiKey))
        return false;
      error(401, "No API key set");
      return true;
    }

    public static void Ping(Action<int, string> error) => Refused(error);

    /// <summary> Signs the gamer with this id in, without a password, and hands a new session. </summary>
    public static void LoginAnonymous(string id, Action<SessionClient> success, Action<int, string> error)
    {
      if (Refused(error))
        return;
      string token = Guid.NewGuid().ToString("N");
      s_Sessions[token] = id;
      success(new SessionClient(token));
    }
  }

  public class SessionClient
  {
    readonly string m_Token;

    internal SessionClient(string token) => m_Token = token;

    public string Serialize() => m_Token;
    public static SessionClient Deserialize(string session) => new SessionClient(session);

    string Gamer => Client.s_Sessions[m_Token];

    bool Refused(Action<int, string> error)
    {
      if (Client.Refused(error))
        return true;
      if (Client.s_Sessions.ContainsKey(m_Token ?? ""))
        return false;
      error(401, "Unknown session");
      return true;
    }

    public void Ping(Action success, Action<int, string> error)
    {
      if (!Refused(error))
        success();
    }

    public void StorageGet(string key, Action<IDictionary<string, string>> success, Action<int, string> error)
    {
      if (Refused(error))
        return;
      if (Client.s_Storage.TryGetValue(Gamer + "/" + key, out string value))
        success(new Dictionary<string, string> { { "_json", value } });
      else
        error(404, "Nothing stored under " + key);
    }

    public void StoragePut<T>(string key, T value, Action success, Action<int, string> error)
    {
      if (Refused(error))
        return;
      Client.s_Storage[Gamer + "/" + key] = Convert.ToString(value);
      success();
    }

    Dictionary<string, int> Board(string id)
    {
      if (!Client.s_Leaderboards.ContainsKey(id))
        Client.s_Leaderboards[id] = new Dictionary<string, int>();
      return Client.s_Leaderboards[id];
    }

    List<Rank> Ranks(string id) => Board(id).OrderByDescending(e => e.Value).Select((e, i) => new Rank { Name = e.Key, Score = e.Value, Position = i + 1 }).ToList();

    public void UpdateLeaderboard(string id, int score, Action<Rank> success, Action<int, string> error)
    {
      if (Refused(error))
        return;
      Dictionary<string, int> board = Board(id);
      board[Gamer] = board.TryGetValue(Gamer, out int best) ? Math.Max(best, score) : score;
      success(Ranks(id).Find(r => r.Name == Gamer));
    }

    public void LeaderboardAndRank(string id, Action<LeaderboardAndRank> success, Action<int, string> error)
    {
      if (Refused(error))
        return;
      List<Rank> ranks = Ranks(id);
      success(new LeaderboardAndRank { Entries = ranks, Rank = ranks.Find(r => r.Name == Gamer) });
    }

    HashSet<string> Unlocked
    {
      get
      {
        if (!Client.s_Unlocked.ContainsKey(Gamer))
          Client.s_Unlocked[Gamer] = new HashSet<string>();
        return Client.s_Unlocked[Gamer];
      }
    }

    public void Achievements(Action<AchievementList> success, Action<int, string> error)
    {
      if (Refused(error))
        return;
      var list = new AchievementList();
      list.AddRange(Unlocked.Select(id => new Achievement { Id = id }));
      success(list);
    }

    /// <summary> The first unlock of an id calls unlocked, a repeat calls callback. </summary>
    public void Achievement(string id, Action callback, Action<Achievement> unlocked, Action<int, string> error)
    {
      if (Refused(error))
        return;
      if (Unlocked.Add(id))
        unlocked(new Achievement { Id = id });
      else
        callback();
    }
  }

  public class Rank
  {
    public string Name;
    public int Score;
    public int Position;
  }

  public class LeaderboardAndRank
  {
    public List<Rank> Entries;
    public Rank Rank;
  }

  public class Achievement
  {
    public string Id;
  }

  public class AchievementList : List<Achievement> { }
}
