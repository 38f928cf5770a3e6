// Stand-in of the device side, not a device: Android's Java bridge, the handheld and the profiler.
// A call logs itself and does nothing else; a getter gives an empty value. A native plug-in's
// reply arrives only when the host sends it (`send OBJECT METHOD ARG`).
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        readonly string className;

        public AndroidJavaClass(string className) { this.className = className; }

        public void CallStatic(string methodName, params object[] args) { Log(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Log(methodName, args);
            return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T);
        }

        void Log(string methodName, object[] args)
        {
            Debug.Log("[android] " + className + "." + methodName + "(" + string.Join(", ", args.Select(a => a is string ? "\"" + a + "\"" : a == null ? "null" : a.ToString())) + ")");
        }

        public void Dispose() { }
    }

    public enum FullScreenMovieControlMode { CancelOnInput = 2, Hidden = 3 }

    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("[handheld] vibrate"); }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("[handheld] play movie " + path + " (" + controlMode + ")");
            return true;
        }
    }

    public static class Profiler
    {
        public static bool enabled { get; set; }
    }
}
