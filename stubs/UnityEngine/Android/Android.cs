// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, UnityEngine.Android.Permission) as it is off
// Android (see README): there is no Java runtime, so calls do nothing and return default values; permissions are granted.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public static bool HasUserAuthorizedPermission(string permission) => true;

        public static void RequestUserPermission(string permission)
        {
        }
    }
}
