/*
 * Contract that reacts to an AuthState and reports a bool result.
 */
using Zalrorel.Client.LoginClient.Authentication;

namespace LoginService.Services
{
    public interface IAuthRouterService
    {
        bool HandleAuthState(AuthState authState);
    }
}
