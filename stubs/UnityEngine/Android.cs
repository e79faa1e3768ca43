// Stand-in for the Unity engine's Android Java bridge. There is no Java VM here: the device is a
// plain stand-in whose fields and method results are the values a host puts into Device.
using System.Collections.Generic;

namespace UnityEngine
{
  /// <summary>
  /// A Java object seen from C#. A member answers the value the host set under
  /// "javaClass.member" in Device; a Java object that has no value is a new empty one of the class
  /// the Java method returns, so chained calls run on; anything else is the default of its type.
  /// </summary>
  public class AndroidJavaObject
  {
    /// <summary>
    /// Stand-in API: what the device answers, e.g. Device["android.os.Build.DEVICE"] = "generic".
    /// </summary>
    public static readonly Dictionary<string, object> Device = new Dictionary<string, object>();

    // The Java classes that the members the game calls return.
    static readonly Dictionary<string, string> returnClasses = new Dictionary<string, string>
    {
      { "com.unity3d.player.UnityPlayer.currentActivity", "android.app.Activity" },
      { "android.app.Activity.getPackageManager", "android.content.pm.PackageManager" },
      { "android.content.pm.PackageManager.getPackageInfo", "android.content.pm.PackageInfo" },
      { "android.app.Activity.getContentResolver", "android.content.ContentResolver" },
      { "com.google.android.gms.ads.identifier.AdvertisingIdClient.getAdvertisingIdInfo", "com.google.android.gms.ads.identifier.AdvertisingIdClient$Info" },
    };

    readonly string className;

    public AndroidJavaObject(string className, params object[] args)
    {
      this.className = className;
    }

    public void Call(string methodName, params object[] args)
    {
    }

    public ReturnType Call<ReturnType>(string methodName, params object[] args)
    {
      return Answer<ReturnType>(methodName);
    }

    public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
    {
      return Answer<ReturnType>(methodName);
    }

    public FieldType Get<FieldType>(string fieldName)
    {
      return Answer<FieldType>(fieldName);
    }

    public FieldType GetStatic<FieldType>(string fieldName)
    {
      return Answer<FieldType>(fieldName);
    }

    T Answer<T>(string member)
    {
      var key = className + "." + member;
      object value;
      if (Device.TryGetValue(key, out value))
        return (T)value;
      if (typeof(T) == typeof(AndroidJavaObject))
      {
        string returned;
        return (T)(object)new AndroidJavaObject(returnClasses.TryGetValue(key, out returned) ? returned : "java.lang.Object");
      }
      return default(T);
    }
  }

  public class AndroidJavaClass : AndroidJavaObject
  {
    public AndroidJavaClass(string className) : base(className)
    {
    }
  }
}
