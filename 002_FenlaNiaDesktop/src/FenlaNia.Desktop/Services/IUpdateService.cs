namespace FenlaNia.Desktop.Services;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Checks for newer versions of the desktop app and applies them.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Checks for a newer release.
    /// Returns the newer version string, or null when already up to date.
    /// </summary>
    Task<string?> CheckAsync();

    /// <summary>
    /// Downloads the available version's update package and applies it
    /// (restarts the app into the new version).
    /// </summary>
    Task DownloadAndApplyAsync(IProgress<int> progress, CancellationToken cancellationToken);
}

/// <summary>
/// Low-level update source. Abstracted so the ViewModel can be tested
/// without the update runtime.
/// </summary>
public interface IUpdateSource
{
    /// <summary>True when running from an installed bundle.</summary>
    bool IsInstalled { get; }

    /// <summary>Latest-release check; null when already up to date.</summary>
    Task<string?> CheckAsync();

    /// <summary>Downloads the found update.</summary>
    Task DownloadAsync(IProgress<int> progress, CancellationToken cancellationToken);

    /// <summary>Applies the downloaded update and restarts the app.</summary>
    void ApplyAndRestart();
}
