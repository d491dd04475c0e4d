/*
 * Describes one call for HttpRestClient: the route appended to its base URL, the method, the
 * content type and an optional JSON body.
 */
using RestSharp;

namespace LenovoLegionToolkit.WPF.Service
{
    public class BaseRequest
    {
        public string ContentType { get; set; } = "application/json";
        public Method Method { get; set; }
        public string? Route { get; set; }
        public object? Parameter { get; set; }
    }
}
