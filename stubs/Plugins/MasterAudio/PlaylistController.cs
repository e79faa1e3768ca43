// Stand-in for the Master Audio plug-in (DarkTonic.MasterAudio.PlaylistController): a music player of the scene that plays nothing but keeps its playlist, clip and volume.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
  public class PlaylistController : MonoBehaviour
  {
    /// <summary>The controllers of the scene, in the order they woke.</summary>
    public static readonly List<PlaylistController> Instances = new List<PlaylistController>();

    public string CurrentPlaylistName;
    public string CurrentClipName;
    public float PlaylistVolume = 1f;
    public bool IsPlaying;
    public bool ControllerIsReady { get; private set; }

    private void Awake()
    {
      Instances.Add(this);
    }

    private void Start()
    {
      ControllerIsReady = true;
    }

    private void OnDestroy()
    {
      Instances.Remove(this);
    }

    /// <summary>The controller on the object of this name, or null (logged) when there is none.</summary>
    public static PlaylistController InstanceByName(string playlistControllerName)
    {
      var controller = Instances.Find(c => c.name == playlistControllerName);
      if (controller == null)
      {
        Debug.LogError("Could not find Playlist Controller '" + playlistControllerName + "'.");
      }
      return controller;
    }

    /// <summary>Nothing is heard, so the fade ends at once at the target volume.</summary>
    public void FadeToVolume(float targetVolume, float fadeTime)
    {
      PlaylistVolume = targetVolume;
    }

    public void ChangePlaylist(string playlistName, bool playFirstClip = true)
    {
      CurrentPlaylistName = playlistName;
      CurrentClipName = null;
      IsPlaying = playFirstClip;
    }

    public void TriggerPlaylistClip(string clipName)
    {
      CurrentClipName = clipName;
      IsPlaying = true;
    }

    public void RestartPlaylist()
    {
      CurrentClipName = null;
      IsPlaying = true;
    }

    public void ResumePlaylist()
    {
      IsPlaying = true;
    }
  }
}
