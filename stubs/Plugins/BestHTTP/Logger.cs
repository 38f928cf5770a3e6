// Replacement of BestHTTP's logger, written from the game's calls: the levels, the formats and a
// default logger that writes to the engine's log.
using System;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static BestHTTP.Logger.ILogger Logger { get; set; } = new BestHTTP.Logger.DefaultLogger();
    }
}

namespace BestHTTP.Logger
{
    public enum Loglevels : byte { All, Information, Warning, Error, Exception }

    public interface ILogger
    {
        Loglevels Level { get; set; }
        string FormatVerbose { get; set; }
        string FormatInfo { get; set; }
        string FormatWarn { get; set; }
        string FormatErr { get; set; }
        string FormatEx { get; set; }

        void Verbose(string division, string verb);
        void Information(string division, string info);
        void Warning(string division, string warn);
        void Error(string division, string err);
        void Exception(string division, string msg, Exception ex);
    }

    public class DefaultLogger : ILogger
    {
        public Loglevels Level { get; set; } = Loglevels.Error;
        public string FormatVerbose { get; set; } = "[{0}] {2}: {1}";
        public string FormatInfo { get; set; } = "[{0}] {2}: {1}";
        public string FormatWarn { get; set; } = "[{0}] {2}: {1}";
        public string FormatErr { get; set; } = "[{0}] {2}: {1}";
        public string FormatEx { get; set; } = "[{0}] {2}: {1} {3}";

        public void Verbose(string division, string verb)
        {
            if (Level <= Loglevels.All) UnityEngine.Debug.Log(string.Format(FormatVerbose, division, verb, "Verbose"));
        }

        public void Information(string division, string info)
        {
            if (Level <= Loglevels.Information) UnityEngine.Debug.Log(string.Format(FormatInfo, division, info, "Information"));
        }

        public void Warning(string division, string warn)
        {
            if (Level <= Loglevels.Warning) UnityEngine.Debug.LogWarning(string.Format(FormatWarn, division, warn, "Warning"));
        }

        public void Error(string division, string err)
        {
            if (Level <= Loglevels.Error) UnityEngine.Debug.LogError(string.Format(FormatErr, division, err, "Error"));
        }

        public void Exception(string division, string msg, Exception ex)
        {
            if (Level <= Loglevels.Exception) UnityEngine.Debug.LogError(string.Format(FormatEx, division, msg, "Exception", ex));
        }
    }
}
