/*
 * Builds GET requests for the info endpoints, sends them through the shared HttpRestClient and
 * returns its typed ApiResponse unchanged.
 */
using QuaroTia.WPF.Configuration;
using RestSharp;

namespace QuaroTia.WPF.Service
{
    public class InfoService : IInfoService
    {
        private readonly HttpRestClient client;
        private readonly string serviceName = "info";
        public InfoService(HttpRestClient client)
        {
            this.client = client;
        }

        public async Task<ApiResponse<WarrantyModel[]>> getServices(string snCode)
        {
            var request = new BaseRequest();
            request.Method = Method.Get;
            request.Route = $"{serviceName}/getServices?snCode={snCode}";
            return await client.ExecuteAsync<WarrantyModel[]>(request);
        }

        public async Task<ApiResponse<VersionModel>> GetVersionAsync()
        {
            var request = new BaseRequest();
            request.Method = Method.Get;
            // The edition decides the query: with EditionConfig.Current.IsZenvalio set, the
            // request adds source=mache; otherwise it has no query string.
            request.Route = EditionConfig.Current.IsZenvalio ? $"{serviceName}/getUpdates?source=mache" : $"{serviceName}/getUpdates";
            return await client.ExecuteAsync<VersionModel>(request);
        }
    }
}
