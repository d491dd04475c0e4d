/*
 * Turns BaseRequest descriptions into REST calls against one base URL and returns ApiResponse
 * envelopes. Each ExecuteAsync overload joins apiUrl and Route, sends any Parameter as JSON and
 * deserializes the body on HTTP 200. On any other status it fills code with the numeric status and
 * msg with the transport error instead. The overloads differ only in whether data is typed.
 */
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace LenovoLegionToolkit.WPF.Service
{
    public class HttpRestClient
    {
        /// <summary>
        /// Prefix of every request URL, joined to Route with no separator added. With apiUrl
        /// "base/" and Route "info/getUpdates", the path is "base/info/getUpdates".
        /// </summary>
        private readonly string apiUrl;
        protected readonly RestClient client;

        public HttpRestClient(string apiUrl)
        {
            this.apiUrl = apiUrl;
            client = new RestClient();
        }

        public async Task<ApiResponse> ExecuteAsync(BaseRequest baseRequest)
        {
            var request = new RestRequest(apiUrl + baseRequest.Route, baseRequest.Method);
            request.AddHeader("Content-Type", baseRequest.ContentType);

            if (baseRequest.Parameter != null)
            {
                var serializeParameter = JsonConvert.SerializeObject(baseRequest.Parameter);
                request.AddJsonBody(serializeParameter);
            }

            var response = await client.ExecuteAsync(request);

            // Only exactly 200 counts as success, so other 2xx codes such as 201 or 204 take the
            // error branch.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<ApiResponse>(response.Content);
            }
            else
            {
                ApiResponse apiResponse = new ApiResponse();
                // The status is sent back as its number in text, so a 404 reply gives code "404".
                apiResponse.code = ((int)response.StatusCode).ToString();
                apiResponse.data = null;
                apiResponse.msg = response.ErrorMessage;
                return apiResponse;
            }
        }

        public async Task<ApiResponse<T>> ExecuteAsync<T>(BaseRequest baseRequest)
        {
            var request = new RestRequest(apiUrl + baseRequest.Route, baseRequest.Method);
            request.AddHeader("Content-Type", baseRequest.ContentType);

            if (baseRequest.Parameter != null)
            {
                var serializeParameter = JsonConvert.SerializeObject(baseRequest.Parameter);
                request.AddJsonBody(serializeParameter);
            }

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<ApiResponse<T>>(response.Content);
            }
            else
            {
                // Unlike the untyped overload, data is not assigned here, so it keeps its default
                // value.
                ApiResponse<T> apiResponse = new ApiResponse<T>();
                apiResponse.code = ((int)response.StatusCode).ToString();
                apiResponse.msg = response.ErrorMessage;
                return apiResponse;
            }
        }
    }
}
