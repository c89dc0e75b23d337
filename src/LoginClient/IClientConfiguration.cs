namespace Zalrorel.Client.LoginClient
{
    /// <summary>
    /// Where the login service is and what the current address asked of it.
    /// </summary>
    public interface IClientConfiguration
    {
        Task<string?> GetApiVersion();

        string? ApiVersion { get; }

        bool TenantFound { get; }

        string Tenant { get; }

        string Version { get; }

        string? Method { get; }

        string? StartupParams { get; }

        Uri ApiRelativeMountPath { get; }

        Uri PushMessageHubUri { get; }

        int AuthPollIntervalMilliseconds { get; }
    }
}
