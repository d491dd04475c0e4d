/*
 * Looks up a device's series and product by model name, as a GET through HttpRestClient's typed
 * ExecuteAsync.
 */
using System;
using System.Threading.Tasks;
using RestSharp;

namespace LenovoLegionToolkit.WPF.Service;

public class DriverService : IDriverService
{
    private readonly string serviceName = "getmodel";
    private readonly HttpRestClient client;

    public DriverService(HttpRestClient client)
    {
        this.client = client;
    }

    public async Task<ApiResponse<DriverModel>> getDriveInfo(string model)
    {
        // The model is escaped so characters such as spaces or "&" stay inside the query value.
        // For example, "A B" is sent as "A%20B".
        var request = new BaseRequest
        {
            Method = Method.Get,
            Route = $"{serviceName}?model={Uri.EscapeDataString(model)}"
        };

        return await client.ExecuteAsync<DriverModel>(request);
    }

}

/// <summary>
/// Both properties turn null into an empty string on get and set, so callers never see null, even
/// when the reply leaves a field out.
/// </summary>
public class DriverModel
{
    private string series;
    public string Series
    {
        get => series ?? string.Empty;
        set => series = value ?? string.Empty;
    }
    private string product;
    public string Product
    {
        get => product ?? string.Empty;
        set => product = value ?? string.Empty;
    }
}
