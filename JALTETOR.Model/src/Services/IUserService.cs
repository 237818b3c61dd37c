/*
 * Current-user and login-state queries run synchronously; login by user name and logout run
 * asynchronously, each returning success and a message.
 */
using System.Threading.Tasks;
using JALTETOR.Model.Models.User;
namespace JALTETOR.Model.Services
{
    public interface IUserService
    {
        (bool success, UserModel user, string message) GetCurrentUser();
        (bool success, string message) IsLoggedIn();
        Task<(bool success, string message)> Login(string username);
        Task<(bool success, string message)> Logout();
    }
}
