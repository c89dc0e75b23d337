/*
 * Extension method that returns the informational version string stamped on an assembly.
 */
using System.Reflection;

namespace LoginService.Services;

public static class AssemblyExtensions
{
    /// <summary>
    /// Retrieve Git Version
    /// </summary>
    /// <param name="assembly">Assembly</param>
    /// <returns>Git version</returns>
    public static string GetGitVersion(this Assembly assembly)
    {
        // First throws InvalidOperationException when the assembly has no informational version
        // attribute.
        var attribute = (AssemblyInformationalVersionAttribute)assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).First();
        return attribute.InformationalVersion;
    }
}
