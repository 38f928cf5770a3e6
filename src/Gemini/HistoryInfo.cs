///
/// 遷移を記録し、戻る際はここの情報を元に実施
/// 

namespace Gemini{
    public enum EHistoryType
    {
        DEFAULT,
        NOT_RECORD,
        UnityScene,
        Webview
    }

    /// <summary>
    /// Each recorded transition implements Go, which performs the transition again when navigating
    /// back.
    /// </summary>
    public abstract class HistoryInfo
    {
        public abstract void Go();

        public virtual EHistoryType HistoryType{ get; set; }
    }
}
