/*
 * Runs a two-step phone login against the "auth" endpoints. SendCode asks the server to send a
 * code to a phone number. Login then posts the phone, that code and a fixed source tag, and gets
 * back the user record with its token. SendCode returns the untyped envelope, while Login returns
 * one with data typed as UserModel.
 */
using System.Threading.Tasks;

namespace LenovoLegionToolkit.WPF.Service
{
    public class LoginService : ILoginService
    {
        private readonly string serviceName = "auth";
        private readonly HttpRestClient client;

        public LoginService(HttpRestClient client)
        {
            this.client = client;
        }

        public async Task<ApiResponse> SendCode(string phone)
        {
            // The phone is escaped before it goes into the query, so a leading "+" is sent as
            // "%2B" and digits pass through unchanged.
            var request = new BaseRequest
            {
                Method = RestSharp.Method.Get,
                Route = $"{serviceName}/sendCode?phone={System.Uri.EscapeDataString(phone)}"
            };

            return await client.ExecuteAsync(request);
        }

        public async Task<ApiResponse<UserModel>> Login(string phone, string code)
        {

            // Newtonsoft keeps the anonymous members' names as JSON keys, giving a body of the
            // form {"phone":…,"code":…,"sourceCode":"manager"}, sent with the POST method.
            var request = new BaseRequest
            {
                Method = RestSharp.Method.Post,
                Route = $"{serviceName}/login",
                Parameter = new
                {
                    phone,
                    code,
                    sourceCode = "manager"
                }
            };

            return await client.ExecuteAsync<UserModel>(request);
        }

    }

    /// <summary>
    /// Each of the seven properties turns null into an empty string on both get and set. Fields
    /// missing from the login reply therefore read as "" and are never null.
    /// </summary>
    public class UserModel
    {
        private string userId;
        private string phone;
        private string userName;
        private string nickName;
        private string userHeadImg;
        private string token;
        private string tokenTimeout;

        public string UserId
        {
            get => userId ?? string.Empty;
            set => userId = value ?? string.Empty;
        }

        public string Phone
        {
            get => phone ?? string.Empty;
            set => phone = value ?? string.Empty;
        }

        public string UserName
        {
            get => userName ?? string.Empty;
            set => userName = value ?? string.Empty;
        }

        public string NickName
        {
            get => nickName ?? string.Empty;
            set => nickName = value ?? string.Empty;
        }

        public string UserHeadImg
        {
            get => userHeadImg ?? string.Empty;
            set => userHeadImg = value ?? string.Empty;
        }
        public string Token
        {
            get => token ?? string.Empty;
            set => token = value ?? string.Empty;
        }

        public string TokenTimeout
        {
            get => tokenTimeout ?? string.Empty;
            set => tokenTimeout = value ?? string.Empty;
        }
    }
}
