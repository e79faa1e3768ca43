using System.Collections.Generic;
using System.Net.Http;
using SelviTor.Example;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// Other players' games as the backend stand-in sees them: requests sent with its own actions, as
  /// a player's game sends them.
  /// </summary>
  public static class Backend
  {
    /// <summary>The saved player's id on its backend.</summary>
    public const string Me = "player1";

    /// <summary>One request to the backend: its reply.</summary>
    public static string Send(GameHost host, params string[] fields)
    {
      var form = new Dictionary<string, string>();
      for (int i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
      using (var http = new HttpClient())
        return http.PostAsync(host.Server.Url + "/eocserver", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>A new player on the backend with its name, rank and leader sent: its id.</summary>
    public static string NewPlayer(GameHost host, string name, string leader = "baseId=Pyra,level=4")
    {
      var id = Send(host, "action", "createPlayer").Trim().Split('=')[1];
      Send(host, "action", "friendList", "playerId", id, "name", name, "rank", "3", "leaderHeroData", leader);
      return id;
    }
  }
}
