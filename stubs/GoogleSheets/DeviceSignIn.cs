// Stand-in for Google's OAuth 2.0 device sign-in (accounts.google.com/o/oauth2/device/code, /token).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text.Json;

namespace Stubs.GoogleSheets
{
  public class DeviceSignIn
  {
    public const string VerificationUrl = SheetsServer.AccountsHost + "/o/oauth2/device/usercode";
    public const string DeviceGrant = "http://oauth.net/grant_type/device/1.0";

    private class Pending { public string UserCode; public bool Approved; }

    private readonly Dictionary<string, Pending> deviceCodes = new Dictionary<string, Pending>();
    private readonly HashSet<string> refreshTokens = new HashSet<string>();
    private readonly HashSet<string> accessTokens = new HashSet<string>();

    /// <summary>The device code request: a code for the user to enter at the verification url.</summary>
    public string RequestCode()
    {
      var pending = new Pending { UserCode = Token(4) + "-" + Token(4) };
      var deviceCode = Token(24);
      deviceCodes[deviceCode] = pending;
      return Json(new Dictionary<string, object> {
        { "device_code", deviceCode }, { "user_code", pending.UserCode },
        { "verification_url", VerificationUrl }, { "expires_in", 1800 }, { "interval", 5 } });
    }

    /// <summary>What the user does on the verification page: enters the code. False for an unknown code.</summary>
    public bool Approve(string userCode)
    {
      foreach (var pending in deviceCodes.Values)
        if (pending.UserCode == userCode) return pending.Approved = true;
      return false;
    }

    /// <summary>The token request, with the device code or a refresh token; false with an error object when refused.</summary>
    public bool Token(NameValueCollection form, out string json)
    {
      Pending pending;
      var grant = form["grant_type"];
      if (grant == DeviceGrant && deviceCodes.TryGetValue(form["code"] ?? "", out pending))
      {
        if (!pending.Approved)
        {
          json = Error("authorization_pending");
          return false;
        }
        deviceCodes.Remove(form["code"]);
        var refresh = Token(32);
        refreshTokens.Add(refresh);
        json = Json(new Dictionary<string, object> {
          { "access_token", NewAccessToken() }, { "token_type", "Bearer" }, { "expires_in", 3600 }, { "refresh_token", refresh } });
        return true;
      }
      if (grant == "refresh_token" && refreshTokens.Contains(form["refresh_token"] ?? ""))
      {
        json = Json(new Dictionary<string, object> { { "access_token", NewAccessToken() }, { "token_type", "Bearer" }, { "expires_in", 3600 } });
        return true;
      }
      json = Error(grant == DeviceGrant || grant == "refresh_token" ? "invalid_grant" : "unsupported_grant_type");
      return false;
    }

    /// <summary>True for an "Authorization: Bearer ..." header with a token this server gave out.</summary>
    public bool IsAuthorized(string authorization)
    {
      return authorization != null && authorization.StartsWith("Bearer ") && accessTokens.Contains(authorization.Substring(7));
    }

    private string NewAccessToken()
    {
      var token = "ya29." + Token(32);
      accessTokens.Add(token);
      return token;
    }

    private static string Token(int length)
    {
      return RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", length);
    }

    private static string Error(string error) { return Json(new Dictionary<string, object> { { "error", error } }); }

    private static string Json(Dictionary<string, object> values) { return JsonSerializer.Serialize(values); }
  }
}
