/*
 * Fetches driver details for a model name with a GET request to the getmodel route and returns the
 * typed reply from HttpRestClient. DriverModel never hands out null, because a null Series or
 * Product is read and stored as an empty string.
 */
using RestSharp;

namespace QuaroTia.WPF.Service
{

    public class DriverModel
    {
        private string series;
        private string product;

        public string Series
        {
            get => series ?? string.Empty;
            set => series = value ?? string.Empty;
        }

        public string Product
        {
            get => product ?? string.Empty;
            set => product = value ?? string.Empty;
        }
    }
    public class DriverService : IDriverService
    {
        private readonly HttpRestClient client;
        private readonly string serviceName = "getmodel";

        public DriverService(HttpRestClient client)
        {
            this.client = client;
        }

        public async Task<ApiResponse<DriverModel>> getDriveInfo(string model)
        {
            // The model name is URL-escaped so spaces or & cannot break the query string, e.g. "A
            // B&C" is sent as model=A%20B%26C.
            BaseRequest req = new ()
            {
                Method = Method.Get,
                Route = serviceName + $"?model={Uri.EscapeDataString(model)}"
            };

            return await client.ExecuteAsync<DriverModel>(req);
        }

    }
}
