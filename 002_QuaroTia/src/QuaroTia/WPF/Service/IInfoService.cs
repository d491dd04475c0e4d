/*
 * Asynchronous queries: warranty entries by serial code, and version details.
 */
namespace QuaroTia.WPF.Service
{
    public interface IInfoService
    {
        Task<ApiResponse<WarrantyModel[]>> getServices(string snCode);

        Task<ApiResponse<VersionModel>> GetVersionAsync();
    }
}
