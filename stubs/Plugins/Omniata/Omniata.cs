// Stand-in for the Omniata analytics SDK (OmniataSDK.Omniata): nothing is sent; the launch and every tracked event are recorded.
using System.Collections.Generic;
using UnityEngine;

namespace OmniataSDK
{
  public class Omniata : MonoBehaviour
  {
    public enum LogLevel
    {
      Verbose
    }

    /// <summary>An event the game tracked: its type and parameters.</summary>
    public class TrackedEvent
    {
      public string EventType;
      public Dictionary<string, string> Parameters;
    }

    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public string Org { get; private set; }
    public bool Launched { get; private set; }

    /// <summary>Every event tracked since launch, oldest first.</summary>
    public readonly List<TrackedEvent> TrackedEvents = new List<TrackedEvent>();

    public void appDidLaunch(string apiKey, string userId, string org, LogLevel logLevel)
    {
      ApiKey = apiKey;
      UserId = userId;
      Org = org;
      Launched = true;
    }

    public void TrackOm(string eventType, Dictionary<string, string> parameters)
    {
      TrackedEvents.Add(new TrackedEvent { EventType = eventType, Parameters = parameters });
    }

    /// <summary>The SDK's "om_load" event, sent when the app comes back.</summary>
    public void TrackOmLoad()
    {
      TrackOm("om_load", new Dictionary<string, string>());
    }

    /// <summary>The SDK's "om_advertiser_id" event; there is no advertising id here, so it carries none.</summary>
    public void TrackOmAdvertiserID()
    {
      TrackOm("om_advertiser_id", new Dictionary<string, string>());
    }
  }
}
