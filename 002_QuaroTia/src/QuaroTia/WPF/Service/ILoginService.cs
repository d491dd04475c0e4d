/*
 * SendCode sends a phone a code; Login trades phone and code for a user.
 */
namespace QuaroTia.WPF.Service
{
    public interface ILoginService
    {
        Task<ApiResponse<UserModel>> Login(string phone, string code);

        Task<ApiResponse> SendCode(string phone);
    }
}
