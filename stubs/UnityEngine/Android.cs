// Stand-in for Unity's Android bridge (Unity engine): no Java here, so every call does nothing and returns a default; nothing throws.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Inert<T>();
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Inert<T>();
        }

        public T GetStatic<T>(string fieldName)
        {
            return Inert<T>();
        }

        public void Dispose()
        {
        }

        // A Java object result is a new inert object, a string is empty; anything else is the type's default.
        private static T Inert<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("");
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)"";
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
