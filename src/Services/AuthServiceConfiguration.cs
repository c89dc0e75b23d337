/*
 * Settings object handed to the authentication service. The constructor checks each dependency
 * against null with DesignByContract.Requires. It then copies the API mount path into BaseUri and
 * stores the FIDO2 handler and the JSON client factory.
 */
using System;
using Common;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;

namespace LoginService.Services;

public class AuthServiceConfiguration : IAuthServiceConfiguration
{
    /// <summary>
    /// The properties have public setters, so values set by the constructor can be replaced later.
    /// </summary>
    public Uri BaseUri { get; set; } 
    public IJsonClientFactory JsonClientFactory { get; set; }
    public IFido2AuthenticationHandler Fido2AuthenticationHandler { get; set; }
        
    public AuthServiceConfiguration(IClientConfiguration clientConfiguration, IFido2AuthenticationHandler fido2AuthenticationHandler, IJsonClientFactory jsonClientFactory)
    {
        DesignByContract.Requires<ArgumentNullException>(clientConfiguration != null);
        DesignByContract.Requires<ArgumentNullException>(fido2AuthenticationHandler != null);
        DesignByContract.Requires<ArgumentNullException>(jsonClientFactory != null);
        BaseUri = clientConfiguration.ApiRelativeMountPath;
        Fido2AuthenticationHandler = fido2AuthenticationHandler;
        JsonClientFactory = jsonClientFactory;
    }
}
