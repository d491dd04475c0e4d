/*
 * Describes one HTTP call: a RestSharp method, a route, a content type that defaults to JSON, and
 * an optional payload.
 */
using System.Net.Http;
using RestSharp;

namespace QuaroTia.WPF.Service
{
    public class BaseRequest
    {
        public Method Method { get; set; }
        public string Route { get; set; }
        public string ContentType { get; set; } = "application/json";
        public object? Parameter { get; set; }
    }
}
