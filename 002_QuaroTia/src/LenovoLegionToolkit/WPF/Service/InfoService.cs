/*
 * Queries the "info" endpoints with typed GETs through HttpRestClient. It fetches warranty service
 * records for a serial number and the latest update description.
 */
using System.Threading.Tasks;

namespace LenovoLegionToolkit.WPF.Service
{
    public class InfoService : IInfoService
    {
        private readonly string serviceName = "info";
        private readonly HttpRestClient client;

        public InfoService(HttpRestClient client)
        {
            this.client = client;
        }

        public async Task<ApiResponse<WarrantyModel[]>> getServices(string snCode)
        {
            // snCode is appended to the query unescaped, so it is sent exactly as given.
            var request = new BaseRequest
            {
                Method = RestSharp.Method.Get,
                Route = $"{serviceName}/getServices?snCode=" + snCode
            };

            return await client.ExecuteAsync<WarrantyModel[]>(request);
        }

        public async Task<ApiResponse<VersionModel>> GetVersionAsync()
        {
            // Takes no parameters. The reply's data maps onto VersionModel through its
            // JsonProperty names.
            var request = new BaseRequest
            {
                Method = RestSharp.Method.Get,
                Route = $"{serviceName}/getUpdates"
            };

            return await client.ExecuteAsync<VersionModel>(request);
        }

    }
}
