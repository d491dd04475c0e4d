/*
 * Sends a BaseRequest through RestSharp to a fixed base URL and turns the reply into an
 * ApiResponse envelope, with one overload untyped and one typed by the data payload. The full URL
 * is apiUrl followed directly by the request's Route, so the base URL must carry its own trailing
 * separator. On HTTP 200 the body is deserialized with Newtonsoft. Any other status becomes an
 * envelope carrying the numeric status as text, e.g. 404 gives code "404", along with RestSharp's
 * ErrorMessage.
 */
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace QuaroTia.WPF.Service
{
    public class HttpRestClient
    {
        protected readonly RestClient client;
        private readonly string apiUrl;
        public HttpRestClient(string apiUrl)
        {
            this.apiUrl = apiUrl;
            // One RestClient is reused for every request made through this instance.
            client = new RestClient();
        }

        public async Task<ApiResponse> ExecuteAsync(BaseRequest baseRequest)
        {
            var request = new RestRequest($"{apiUrl}{baseRequest.Route}", baseRequest.Method);
            request.AddHeader("Content-Type", baseRequest.ContentType);
            // Newtonsoft serializes the parameter object before it is attached as the JSON body; a
            // null Parameter sends no body.
            if (baseRequest.Parameter != null)
                request.AddJsonBody(JsonConvert.SerializeObject(baseRequest.Parameter));
            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<ApiResponse>(response.Content);
            }
            else
            {
                return new ApiResponse
                {
                    code = ((int)response.StatusCode).ToString(),
                    data = null,
                    msg = response.ErrorMessage
                };
            }
        }
        public async Task<ApiResponse<T>> ExecuteAsync<T>(BaseRequest baseRequest)
        {
            var request = new RestRequest($"{apiUrl}{baseRequest.Route}", baseRequest.Method);
            request.AddHeader("Content-Type", baseRequest.ContentType);
            if (baseRequest.Parameter != null)
                request.AddJsonBody(JsonConvert.SerializeObject(baseRequest.Parameter));
            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<ApiResponse<T>>(response.Content);
            }
            else
            {
                return new ApiResponse<T>
                {
                    code = ((int)response.StatusCode).ToString(),
                    data = default,
                    msg = response.ErrorMessage
                };
            }
        }
    }
}
