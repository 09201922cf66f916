// Stand-in for the Unity engine (UnityEngine): WWW (no network here: every request finishes with an error)
// and the Android Java bridge (inert: calls do nothing and return default values, except the device's
// uptime, android.os.SystemClock.elapsedRealtime, which this machine answers).
using System;
using System.Net;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            this.url = url;
        }

        public string url { get; }
        public bool isDone => true;
        public string error => "Cannot resolve destination host";
        public string text => "";
        public byte[] bytes => new byte[0];
        public override bool keepWaiting => !isDone;

        // Form encoding, as the engine's: a space becomes '+'.
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        private readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args) => default(T);
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (_className == "android.os.SystemClock" && methodName == "elapsedRealtime")
            {
                return (T)(object)Environment.TickCount64;
            }
            return default(T);
        }
        public T GetStatic<T>(string fieldName) => default(T);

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

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;
    }
}
