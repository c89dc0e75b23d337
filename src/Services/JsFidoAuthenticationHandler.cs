/*
 * Hands FIDO login and attestation challenges to page JavaScript functions and returns whatever
 * string they produce.
 */
using Common;
using Zalrorel.Client.LoginClient.Authentication;
using Microsoft.JSInterop;

namespace LoginService.Services
{
    /// <summary>
    /// FIDO authentication methods implemented by JavaScript APIs
    /// </summary>
    public class JsFidoAuthenticationHandler : IFido2AuthenticationHandler
    {
        private readonly IJSRuntime _jsRuntime;
        /// <param name="jsRuntime">The blazor injected JS runtime</param>
        public JsFidoAuthenticationHandler(IJSRuntime jsRuntime)
        {
            // The runtime is checked up front so that a missing injection fails at construction
            // rather than at the first FIDO call.
            DesignByContract.Requires<ArgumentNullException>(jsRuntime != null);

            _jsRuntime = jsRuntime;
        }

        public async Task<string> ProcessFidoLogin(string fidoLoginChallenge)
        {
            // The challenge is passed unchanged as the only argument, and a JavaScript error
            // surfaces from InvokeAsync as an exception.
            return await _jsRuntime.InvokeAsync<string>("handleFidoLogin", fidoLoginChallenge);
        }

        public async Task<string> ProcessFidoAttestation(string fidoAttestationChallenge)
        {
            return await _jsRuntime.InvokeAsync<string>("handleFidoAttestation", fidoAttestationChallenge);
        }
    }
}
