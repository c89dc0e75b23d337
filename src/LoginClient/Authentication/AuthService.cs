/*
 * Client side of the login service's auth and methods endpoints. Each call builds a fresh client
 * from the configured factory and addresses a path under the configured base URI. A sign-in round
 * trip posts the model to auth and reads the server's next model back. When that answer carries a
 * FIDO challenge, HandleFidoCommands has the browser handler answer it in place, so the same model
 * can be posted again.
 */
using Common;

namespace Zalrorel.Client.LoginClient.Authentication
{
    public interface IFido2AuthenticationHandler
    {
        Task<string> ProcessFidoLogin(string fidoLoginChallenge);

        Task<string> ProcessFidoAttestation(string fidoAttestationChallenge);
    }

    public interface IAuthServiceConfiguration
    {
        Uri BaseUri { get; }

        IJsonClientFactory JsonClientFactory { get; }

        IFido2AuthenticationHandler Fido2AuthenticationHandler { get; }
    }

    public interface IAuthService
    {
        Task<AuthResponse> AuthAsync(AuthResponse model);

        Task<bool> HandleFidoCommands(AuthResponse model);

        Task<string[]> GetMethodsAsync();
    }

    public class AuthService : IAuthService
    {
        private readonly IAuthServiceConfiguration _configuration;

        public AuthService(IAuthServiceConfiguration configuration)
        {
            // A null configuration throws ArgumentNullException here rather than at the first
            // call.
            DesignByContract.Requires<ArgumentNullException>(configuration != null);

            _configuration = configuration;
        }

        public async Task<AuthResponse> AuthAsync(AuthResponse model)
        {
            // AppendPaths trims slashes before joining, so a base of /ls/acme/ posts to
            // /ls/acme/auth.
            return await _configuration.JsonClientFactory.CreateClient()
                .PostAsync<AuthResponse, AuthResponse>(_configuration.BaseUri.AppendPaths("auth"), model);
        }

        /// <summary>
        /// Hands a FIDO challenge in the server's answer to the browser and puts the browser's
        /// answer in the model; false when the answer holds no challenge.
        /// </summary>
        public async Task<bool> HandleFidoCommands(AuthResponse model)
        {
            var handler = _configuration.Fido2AuthenticationHandler;

            // The login challenge is checked first, so when both are set only it is answered, and
            // both are then cleared.
            if (!string.IsNullOrEmpty(model.FidoLoginChallenge))
            {
                model.FidoAnswer = await handler.ProcessFidoLogin(model.FidoLoginChallenge);
            }
            else if (!string.IsNullOrEmpty(model.FidoAttestationChallenge))
            {
                model.FidoAnswer = await handler.ProcessFidoAttestation(model.FidoAttestationChallenge);
            }
            else
            {
                return false;
            }

            // After this the model carries only FidoAnswer, and a second call on the same model
            // returns false.
            model.FidoLoginChallenge = model.FidoAttestationChallenge = null;
            return true;
        }

        public async Task<string[]> GetMethodsAsync()
        {
            // The reply is a JSON string array of method names, such as ["pwd", "bankid"].
            return await _configuration.JsonClientFactory.CreateClient()
                .GetAsync<string[]>(_configuration.BaseUri.AppendPaths("methods"));
        }
    }
}
