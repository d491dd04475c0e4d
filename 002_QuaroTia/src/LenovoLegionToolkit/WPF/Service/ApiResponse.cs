/*
 * Holds the code/msg/data envelope that HttpRestClient deserializes replies into, either untyped
 * or with data typed as T.
 */
namespace LenovoLegionToolkit.WPF.Service
{
    public class ApiResponse
    {
        public string? msg { get; set; }
        public string? code { get; set; }
        public object? data { get; set; }
    }

    public class ApiResponse<T>
    {
        public string? code { get; set; }
        public string? msg { get; set; }
        public T? data { get; set; }
    }
}
