/*
 * Wraps static calls on an Android Java class, either returning a typed value or not.
 */
namespace Facebook.Unity.Mobile.Android
{
    
    internal interface IAndroidJavaClass
    {
        T CallStatic<T>(string methodName);

        void CallStatic(string methodName, params object[] args);
    }
}
