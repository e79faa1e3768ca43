// Stand-in for the Unity engine: UnityEngine.WWW, an HTTP request run in the background (HttpClient).
// UNITY_WWW_URL_MAP ("prefix=replacement;..."), e.g.
// "https://spreadsheets.google.com=http://127.0.0.1:5001;https://accounts.google.com=http://127.0.0.1:5001",
// sends the URLs that start with a prefix to the replacement. Only 127.0.0.1 and localhost are
// reached: any other host fails as an unreachable one does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
  public class WWW : YieldInstruction
  {
    public const string UrlMapVariable = "UNITY_WWW_URL_MAP";

    private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

    private volatile bool done;
    private string errorText;
    private byte[] body = new byte[0];

    /// <summary>
    /// Form encoding: a space becomes '+', other reserved characters %XX.
    /// </summary>
    public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    public static string UnEscapeURL(string s) { return System.Net.WebUtility.UrlDecode(s); }

    public WWW(string url) : this(url, null, new Dictionary<string, string>()) { }

    public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

    public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers)) { }

    /// <summary>GET when postData is null, POST otherwise.</summary>
    public WWW(string url, byte[] postData, Dictionary<string, string> headers)
    {
      Task.Run(() => Send(MapUrl(url), postData, headers));
    }

    public bool isDone { get { return done; } }

    /// <summary>Null until the request is done and while it succeeded; "404 Not Found" style for HTTP errors.</summary>
    public string error { get { return done ? errorText : null; } }

    public string text { get { return done ? Encoding.UTF8.GetString(body) : string.Empty; } }

    private async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
    {
      try
      {
        var uri = new Uri(url);
        if (!uri.IsLoopback)
          throw new HttpRequestException("Cannot resolve destination host: " + uri.Host);
        var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
        if (postData != null)
        {
          request.Content = new ByteArrayContent(postData);
          request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }
        foreach (var header in headers)
        {
          if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
          {
            if (request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
          }
          else
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
        using (var response = await client.SendAsync(request))
        {
          body = await response.Content.ReadAsByteArrayAsync();
          if (!response.IsSuccessStatusCode)
            errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
        }
      }
      catch (Exception e)
      {
        errorText = e.Message;
      }
      done = true;
    }

    private static string MapUrl(string url)
    {
      var map = Environment.GetEnvironmentVariable(UrlMapVariable);
      if (string.IsNullOrEmpty(map)) return url;
      foreach (var pair in map.Split(';'))
      {
        int eq = pair.IndexOf('=');
        if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
          return pair.Substring(eq + 1) + url.Substring(eq);
      }
      return url;
    }

    private static Dictionary<string, string> ToDictionary(Hashtable headers)
    {
      var result = new Dictionary<string, string>();
      foreach (DictionaryEntry header in headers)
        result[(string)header.Key] = (string)header.Value;
      return result;
    }
  }
}
