// Stand-in for the Master Audio plug-in (DarkTonic.MasterAudio.MasterAudio): no sound is played; each call is recorded.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
  public class MasterAudio : MonoBehaviour
  {
    /// <summary>A sound the game asked for, with the arguments it gave.</summary>
    public class PlayedSound
    {
      public string SoundGroup;
      public float Volume;
      public float? Pitch;
      public float Delay;
      public string Variation;
      public Transform FollowTransform;
    }

    /// <summary>A custom event the game fired, with where it came from.</summary>
    public class FiredEvent
    {
      public string EventName;
      public Vector3 Origin;
    }

    /// <summary>Every sound played, oldest first.</summary>
    public static readonly List<PlayedSound> PlayedSounds = new List<PlayedSound>();

    /// <summary>Every custom event fired, oldest first.</summary>
    public static readonly List<FiredEvent> FiredEvents = new List<FiredEvent>();

    /// <summary>The volume each sound group was last faded to (groups never faded are at 1).</summary>
    public static readonly Dictionary<string, float> GroupVolumes = new Dictionary<string, float>();

    public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
    {
      PlayedSounds.Add(new PlayedSound { SoundGroup = sType, Volume = volumePercentage, Pitch = pitch, Delay = delaySoundTime, Variation = variationName });
      return true;
    }

    public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
    {
      PlayedSounds.Add(new PlayedSound { SoundGroup = sType, Volume = volumePercentage, Pitch = pitch, Delay = delaySoundTime, Variation = variationName, FollowTransform = sourceTrans });
      return true;
    }

    public static void FireCustomEvent(string customEventName, Vector3 eventOrigin, bool logDupe = true)
    {
      FiredEvents.Add(new FiredEvent { EventName = customEventName, Origin = eventOrigin });
    }

    public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
    {
      GroupVolumes[sType] = newVolume;
    }

    /// <summary>The first playlist controller of the scene, or null (logged) when there is none.</summary>
    public static PlaylistController OnlyPlaylistController
    {
      get
      {
        if (PlaylistController.Instances.Count == 0)
        {
          Debug.LogError("There are no Playlist Controllers in this Scene.");
          return null;
        }
        return PlaylistController.Instances[0];
      }
    }
  }
}
