// Stand-in for the game's backend server: players, login and the friend list, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer.Stub
{
  /// <summary>
  /// Answers what Metagame sends: `?action=createPlayer` (GET) and the actions login, friendList,
  /// inviteFriend, acceptFriend, removeFriend, collectHonor and useFriend, as query or form fields.
  /// Replies are `key=value` lines; the friend list is one block of lines per player, blocks
  /// separated by a blank line. Everything is kept in memory, and in a file when one is given.
  /// </summary>
  public class GameServer : IDisposable
  {
    // The statuses as the game numbers them (SelviTor.Engine.FriendStatus), seen from the asking player.
    const int Invited = 1, Inviting = 2, Friend = 3, Acquaintance = 4;
    const int HonorForFriend = 10, HonorForAcquaintance = 5;
    const long CoolDownMs = 60 * 60 * 1000;

    class PlayerEntry
    {
      public string Id, Name = "", LeaderHeroData = "";
      public int Rank = 1;
      public long LastActive;
    }

    class Relation
    {
      public int Status = Acquaintance;
      public int CollectableHonor;
      public long CoolDownUntil;
    }

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, PlayerEntry> players = new Dictionary<string, PlayerEntry>();
    readonly Dictionary<(string, string), Relation> relations = new Dictionary<(string, string), Relation>();
    readonly Thread thread;
    readonly string dataPath;
    int nextPlayer = 1;

    /// <summary>What the data file holds.</summary>
    class Saved
    {
      public int NextPlayer;
      public List<PlayerEntry> Players;
      public List<SavedRelation> Relations;
    }

    class SavedRelation
    {
      public string From, To;
      public Relation Relation;
    }

    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>
    /// When set, every login is answered with success=0 and this failcode and failtext.
    /// </summary>
    public int? RefuseLoginCode { get; set; }
    public string RefuseLoginText { get; set; } = "";

    public int Port { get; }
    public string Url { get { return "http://127.0.0.1:" + Port; } }

    /// <summary>
    /// Port 0 takes a free port. With a dataPath the players and their relations are read from that
    /// file, when it exists, and written to it after each request.
    /// </summary>
    public GameServer(int port = 0, string dataPath = null)
    {
      this.dataPath = dataPath;
      if (dataPath != null && File.Exists(dataPath))
      {
        var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(dataPath), Json);
        nextPlayer = saved.NextPlayer;
        foreach (var p in saved.Players) players[p.Id] = p;
        foreach (var r in saved.Relations) relations[(r.From, r.To)] = r.Relation;
      }
      Port = port != 0 ? port : FreePort();
      listener.Prefixes.Add(Url + "/");
      listener.Start();
      thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
      thread.Start();
    }

    static int FreePort()
    {
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      var port = ((IPEndPoint) l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

    void Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext ctx;
        try { ctx = listener.GetContext(); }
        catch (Exception) { return; }
        string reply;
        int status = 200;
        try
        {
          var fields = Fields(ctx.Request);
          lock (players)
          {
            reply = Handle(fields);
            if (dataPath != null)
              File.WriteAllText(dataPath, JsonSerializer.Serialize(new Saved
              {
                NextPlayer = nextPlayer,
                Players = players.Values.ToList(),
                Relations = relations.Select(r => new SavedRelation { From = r.Key.Item1, To = r.Key.Item2, Relation = r.Value }).ToList()
              }, Json));
          }
        }
        catch (Exception e)
        {
          status = 400;
          reply = "error=" + e.Message + "\n";
        }
        var bytes = Encoding.UTF8.GetBytes(reply);
        // The server may be closed (Dispose) or the client gone while the request was handled: the
        // reply then has nowhere to go, and the thread goes on to the loop's check.
        try
        {
          ctx.Response.StatusCode = status;
          ctx.Response.ContentType = "text/plain; charset=utf-8";
          ctx.Response.ContentLength64 = bytes.Length;
          ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
          ctx.Response.Close();
        }
        catch (Exception) { }
      }
    }

    static Dictionary<string, string> Fields(HttpListenerRequest request)
    {
      var fields = new Dictionary<string, string>();
      foreach (string key in request.QueryString.Keys)
        if (key != null) fields[key] = request.QueryString[key];
      if (request.HasEntityBody)
      {
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
          var eq = pair.IndexOf('=');
          var key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
          fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
      }
      return fields;
    }

    string Handle(Dictionary<string, string> f)
    {
      string action;
      f.TryGetValue("action", out action);
      if (action == "createPlayer")
      {
        var id = "player" + nextPlayer++;
        players[id] = new PlayerEntry { Id = id, LastActive = Now() };
        return "playerId=" + id + "\n";
      }

      var player = Player(f["playerId"]);
      player.LastActive = Now();
      switch (action)
      {
        case "login":
          if (RefuseLoginCode.HasValue)
            return $"time={Now()}\nsuccess=0\nfailcode={RefuseLoginCode.Value}\nfailtext={RefuseLoginText}\n";
          return $"time={Now()}\nsuccess=1\n";

        case "friendList":
          player.Name = f["name"];
          player.Rank = int.Parse(f["rank"]);
          player.LeaderHeroData = f["leaderHeroData"];
          return FriendList(player);

        case "inviteFriend":
        {
          var other = Player(f["friendId"]).Id;
          if (Rel(player.Id, other).Status == Inviting)
            SetStatus(player.Id, other, Friend, Friend);
          else
            SetStatus(player.Id, other, Invited, Inviting);
          break;
        }
        case "acceptFriend":
        {
          var other = Player(f["friendId"]).Id;
          if (Rel(player.Id, other).Status != Inviting) return "success=0\n";
          SetStatus(player.Id, other, Friend, Friend);
          break;
        }
        case "removeFriend":
          SetStatus(player.Id, Player(f["friendId"]).Id, Acquaintance, Acquaintance);
          break;
        case "collectHonor":
          Rel(player.Id, Player(f["friendId"]).Id).CollectableHonor = 0;
          break;
        case "useFriend":
        {
          var other = Player(f["friendId"]).Id;
          var rel = Rel(player.Id, other);
          rel.CoolDownUntil = Now() + CoolDownMs;
          // The helped player earns honor to collect from the one who used its leader.
          Rel(other, player.Id).CollectableHonor += rel.Status == Friend ? HonorForFriend : HonorForAcquaintance;
          break;
        }
        default:
          throw new ArgumentException("unknown action " + action);
      }
      return "success=1\n";
    }

    PlayerEntry Player(string id)
    {
      PlayerEntry p;
      if (id == null || !players.TryGetValue(id, out p)) throw new ArgumentException("unknown player " + id);
      return p;
    }

    Relation Rel(string from, string to)
    {
      Relation r;
      if (!relations.TryGetValue((from, to), out r)) relations[(from, to)] = r = new Relation();
      return r;
    }

    void SetStatus(string a, string b, int aSees, int bSees)
    {
      Rel(a, b).Status = aSees;
      Rel(b, a).Status = bSees;
    }

    /// <summary>
    /// The other players who have sent their profile, most recently active first, at most 20.
    /// </summary>
    string FriendList(PlayerEntry player)
    {
      var sb = new StringBuilder();
      var now = Now();
      foreach (var other in players.Values.Where(p => p.Id != player.Id && p.LeaderHeroData != "")
                                          .OrderByDescending(p => p.LastActive).Take(20))
      {
        var rel = Rel(player.Id, other.Id);
        sb.Append("playerId=").Append(other.Id).Append('\n')
          .Append("name=").Append(other.Name).Append('\n')
          .Append("rank=").Append(other.Rank).Append('\n')
          .Append("leaderHeroData=").Append(other.LeaderHeroData).Append('\n')
          .Append("status=").Append(rel.Status).Append('\n')
          .Append("available=").Append(rel.CoolDownUntil <= now ? 1 : 0).Append('\n')
          .Append("coolDownUntil=").Append(rel.CoolDownUntil).Append('\n')
          .Append("lastActive=").Append(other.LastActive).Append('\n')
          .Append("collectableHonor=").Append(rel.CollectableHonor).Append('\n')
          .Append('\n');
      }
      // The game reads the reply as a friend list only when "playerId" is in its first characters;
      // an empty first block ends the list.
      return sb.Length > 0 ? sb.ToString() : "\nplayerIds=0\n";
    }

    public void Dispose()
    {
      listener.Close();
    }
  }
}
