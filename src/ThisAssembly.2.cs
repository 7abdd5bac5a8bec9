using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.143.54359")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>The root namespace of the project.</summary>
    internal const string RootNamespace = "Brarovo.Front.Api.VivaWalletPaymentPlugin";

    /// <summary>The assembly configuration.</summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>The assembly version.</summary>
    internal const string AssemblyVersion = "2.0.49.2714";

    /// <summary>The assembly file version.</summary>
    internal const string AssemblyFileVersion = "2.0.49.2714";

    /// <summary>The assembly informational version.</summary>
    internal const string AssemblyInformationalVersion = "2.0.49+0a9ac0b147";

    /// <summary>The assembly title.</summary>
    internal const string AssemblyTitle = "Brarovo.Front.Api.VivaWalletPaymentPlugin";

    /// <summary>The assembly name from which this project is built.</summary>
    internal const string AssemblyName = "Brarovo.Front.Api.VivaWalletPaymentPlugin";
    /// <summary>The Git commit object name.</summary>
    internal const string GitCommitId = "0a9ac0b147c0866555b853376f7abeb7ce30acbe";

    /// <summary>The date of the Git commit indicated by <see cref="GitCommitId"/>.</summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639264478440000000L, System.DateTimeKind.Utc);

    /// <summary>Whether this compilation came from a non-release branch in the repo.</summary>
    internal const bool IsPrerelease = false;

    /// <summary>Whether the repo is clean, and any NuGet packages built should be marked as a public release.</summary>
    internal const bool IsPublicRelease = true;

}
