// Stand-in for the Unity engine's Android Java bridge; there is no Java VM here: calls do nothing and return default values.
namespace UnityEngine
{
  /// <summary>
  /// A Java object seen from C#. Nothing is behind it: Call, Get and CallStatic return the default
  /// of the asked type, except that a Java object asked for is a new empty one, so chained calls run on.
  /// </summary>
  public class AndroidJavaObject
  {
    public AndroidJavaObject(string className, params object[] args)
    {
    }

    public void Call(string methodName, params object[] args)
    {
    }

    public ReturnType Call<ReturnType>(string methodName, params object[] args)
    {
      return Default<ReturnType>();
    }

    public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
    {
      return Default<ReturnType>();
    }

    public FieldType Get<FieldType>(string fieldName)
    {
      return Default<FieldType>();
    }

    public FieldType GetStatic<FieldType>(string fieldName)
    {
      return Default<FieldType>();
    }

    private static T Default<T>()
    {
      if (typeof(T) == typeof(AndroidJavaObject))
        return (T)(object)new AndroidJavaObject("java.lang.Object");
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
