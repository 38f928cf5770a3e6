using Aries.Http;


namespace Aries.Login {
    /// <summary>
    /// ユーザー状態取得用レスポンスクラス
    /// </summary>
    public class UserStatusResponse : AppResBase {

        /// <summary>
        /// ログインステータス
        /// </summary>
        public EUserStatus loginStatus { get; set; }

        /// <summary>
        /// BANタイプフラグ
        /// </summary>
        public BanType banType { get; set; }

    }

}
