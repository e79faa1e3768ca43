namespace Facebook.Unity
{
    
    /// <summary>
    /// Open graph action.
    /// </summary>
    public enum OGActionType
    {
        /// <summary>
        /// Used to share a post.
        /// </summary>
        SEND,

        /// <summary>
        /// Used to ask for an book.
        /// </summary>
        ASKFOR,

        /// <summary>
        /// Used to turn an object.
        /// </summary>
        TURN
    }

    /// <summary>
    /// Facebook unity platform.
    /// </summary>
    public enum FacebookUnityPlatform
    {
        /// <summary>
        /// The Facebook SDK is running on an unknown platform (probably Editor or Standalone).
        /// </summary>
        Unknown,

        /// <summary>
        /// The Facebook SDK is running on the Android platform.
        /// </summary>
        Android,

        /// <summary>
        /// The Facebook SDK is running on the iOS platform.
        /// </summary>
        IOS,

        /// <summary>
        /// The Facebook SDK is running on the WebGL platform.
        /// </summary>
        WebGL,

        /// <summary>
        /// The Facebook SDK is running on the Web Player platform.
        /// </summary>
        WebPlayer
    }

    /// <summary>
    /// HTTP method type.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// HTTP method is GET.
        /// </summary>
        GET = 0,

        /// <summary>
        /// HTTP method is POST.
        /// </summary>
        POST,

        /// <summary>
        /// HTTP method is DELETE.
        /// </summary>
        DELETE,
    }
    
    /// <summary>
    /// Share dialog mode.
    /// </summary>
    public enum ShareDialogMode
    {
        /// <summary>
        /// Sharing will be handled by native facebook apps (either Facebook for iOS or the Katana for Android)
        /// </summary>
        AUTOMATIC, 

        /// <summary>
        /// Sharing will be handled by native facebook apps (either Facebook for iOS or the Katana for Android)
        /// </summary>
        NATIVE, 

        /// <summary>
        /// Sharing will be handled via the web.
        /// </summary>
        WEB, 

        /// <summary>
        /// Sharing will be handled via the Feed dialog.  This is useful for a WebPlayer (or WebGL) game.
        /// </summary>
        FEED 
    };  
}
