/*
 * Calls the auth endpoints through the shared HttpRestClient. Login posts phone and code as JSON
 * and returns the UserModel envelope, and SendCode asks the server by GET to send a code to a
 * phone.
 */
using QuaroTia.WPF.Configuration;
using RestSharp;

namespace QuaroTia.WPF.Service
{
    public class LoginService : ILoginService
    {
        private readonly HttpRestClient client;
        private readonly string serviceName = "auth";
        public LoginService(HttpRestClient client)
        {
            this.client = client;
        }
        public async Task<ApiResponse<UserModel>> Login(string phone, string code)
        {
            var request = new BaseRequest()
            {
                Method = Method.Post,
                Route = $"{serviceName}/login",
                Parameter = EditionConfig.Current.IsZenvalio
                    ? new { phone, code, auth = "mache", platform = "manager" }
                    : new { phone, code, platform = "manager" }
            };
            return await client.ExecuteAsync<UserModel>(request);
        }
        public async Task<ApiResponse> SendCode(string phone)
        {
            var request = new BaseRequest();
            request.Method = Method.Get;
            // Phone goes into the query string URL-encoded, so a leading + stays a plus.
            request.Route = $"{serviceName}/sendCode?phone={Uri.EscapeDataString(phone)}";
            return await client.ExecuteAsync(request);
        }
    }
}
