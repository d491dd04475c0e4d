/*
 * Holds the signed-in user's profile and token as returned by the login call. Every property maps
 * null to an empty string on both set and get. A JSON field that is null or missing therefore
 * still reads as "", and callers can use the values without null checks.
 */
namespace QuaroTia.WPF.Service
{
    public class UserModel
    {
        private string userId = string.Empty;
        public string UserId
        {
            get { return userId ?? string.Empty; }
            set { userId = value ?? string.Empty; }
        }
        private string phone = string.Empty;
        public string Phone
        {
            get { return phone ?? string.Empty; }
            set { phone = value ?? string.Empty; }
        }
        private string userName = string.Empty;
        public string UserName
        {
            get { return userName ?? string.Empty; }
            set { userName = value ?? string.Empty; }
        }
        private string nickName = string.Empty;
        public string NickName
        {
            get { return nickName ?? string.Empty; }
            set { nickName = value ?? string.Empty; }
        }
        private string userHeadImg = string.Empty;
        public string UserHeadImg
        {
            get { return userHeadImg ?? string.Empty; }
            set { userHeadImg = value ?? string.Empty; }
        }
        private string token = string.Empty;
        public string Token
        {
            get { return token ?? string.Empty; }
            set { token = value ?? string.Empty; }
        }
        /// <summary>
        /// Kept as the raw text from the server; nothing here parses it into a time.
        /// </summary>
        private string tokenTimeout = string.Empty;
        public string TokenTimeout
        {
            get { return tokenTimeout ?? string.Empty; }
            set { tokenTimeout = value ?? string.Empty; }
        }
    }
}
