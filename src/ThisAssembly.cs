using System;

/// <summary>Provides access to constants describing this assembly based on command-line provided MSBuild properties.</summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.143.54359")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
internal static class ThisAssembly
{
    /// <summary>
    /// The configuration in which this assembly was built (e.g. "Debug" or "Release").
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// A version string calculated by Nerdbank.GitVersioning.
    /// </summary>
    internal const string AssemblyFileVersion = "2.0.55.57294";

    /// <summary>
    /// A semver string calculated by Nerdbank.GitVersioning.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.0.55+dfce9dba9c";

    /// <summary>
    /// The assembly's original filename.
    /// </summary>
    internal const string AssemblyName = "Brarovo.Front.Api.VivaWalletPaymentPlugin";

    /// <summary>
    /// The assembly's title.
    /// </summary>
    internal const string AssemblyTitle = "Brarovo.Front.Api.VivaWalletPaymentPlugin";

    /// <summary>
    /// The 4-part assembly version (X.Y.Z.0) equivalent to <see cref="AssemblyFileVersion" />, but viewable in the file properties dialog box.
    /// </summary>
    internal const string AssemblyVersion = "2.0.55.57294";

    /// <summary>
    /// The Git commit ID for this build.
    /// </summary>
    internal const string GitCommitId = "dfce9dba9cf07feaf5a6feb3e4f036e977757e93";

    /// <summary>
    /// A value indicating whether this assembly is under development.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// A value indicating whether this assembly is a publicly released build.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The default namespace for files in this project.
    /// </summary>
    internal const string RootNamespace = "Brarovo.Front.Api.VivaWalletPaymentPlugin";

    /// <summary>
    /// The UTC date this build's Git HEAD commit was authored, if any.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(639307626220000000L, DateTimeKind.Utc);
}
