namespace Facebook.Unity
{
    /// <summary>
    /// Callback to initialize SDK when Javascript or iOS Unity SDK is loaded.
    /// </summary>
    public delegate void InitDelegate();

    /// <summary>
    /// Callback to be triggered when the UI state has changed in the unity application.
    /// </summary>
    /// <param name="isUnityShown">Is unity shown.</param>
    public delegate void HideUnityDelegate(bool isUnityShown);
}
