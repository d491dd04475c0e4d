/*
 * Fetches driver data for a model name, wrapped in an ApiResponse.
 */
namespace QuaroTia.WPF.Service
{
    public interface IDriverService
    {
        Task<ApiResponse<DriverModel>> getDriveInfo(string model);
    }
}
