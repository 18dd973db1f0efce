/*
 * Update checking and installation for the desktop app. UpdateService guards and sequences calls
 * to an IUpdateSource. VelopackUpdateSource implements that interface with Velopack's
 * UpdateManager and keeps the result of the last check in _update. Calls must go check, then
 * download, then apply. Download and apply use the stored update and do nothing while it is null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Velopack;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Atualizações do programa sobre um <see cref="IUpdateSource"/>. Fora de uma instalação não há atualização.
/// </summary>
public sealed class UpdateService : IUpdateService
{
    /// <summary>Variável de ambiente com o endereço (ou pasta) do feed de versões; sem ela, nada é buscado.</summary>
    public const string FeedVariable = "FENLANIA_UPDATE_URL";

    private readonly IUpdateSource _source;

    public UpdateService(IUpdateSource source)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
    }

    /// <summary>
    /// The feed comes from the environment variable. When it is unset or blank, the source has no
    /// manager and reports that the app is not installed.
    /// </summary>
    public static UpdateService CreateDefault() =>
        new(new VelopackUpdateSource(Environment.GetEnvironmentVariable(FeedVariable)));

    /// <summary>
    /// Outside an installation the source is not asked at all, and null means there is no update.
    /// </summary>
    public async Task<string?> CheckAsync() => _source.IsInstalled ? await _source.CheckAsync() : null;

    public async Task DownloadAndApplyAsync(IProgress<int> progress, CancellationToken cancellationToken)
    {
        await _source.DownloadAsync(progress, cancellationToken);
        // Checked again after the download, so a cancellation that arrives as the download ends
        // never applies the update or restarts the app.
        cancellationToken.ThrowIfCancellationRequested();
        _source.ApplyAndRestart();
    }
}

/// <summary>Fonte de atualizações do Velopack (<see cref="UpdateManager"/>).</summary>
public sealed class VelopackUpdateSource : IUpdateSource
{
    private readonly UpdateManager? _manager;
    private UpdateInfo? _update;

    public VelopackUpdateSource(string? feedUrlOrPath)
    {
        // A blank feed leaves _manager null, which turns every other member into a no-op.
        _manager = string.IsNullOrWhiteSpace(feedUrlOrPath) ? null : new UpdateManager(feedUrlOrPath);
    }

    public bool IsInstalled => _manager?.IsInstalled ?? false;

    public async Task<string?> CheckAsync()
    {
        // Each check overwrites the stored update; it is null when no newer release is found.
        _update = _manager is null ? null : await _manager.CheckForUpdatesAsync();
        return _update?.TargetFullRelease.Version.ToString();
    }

    /// <summary>
    /// progress.Report is passed as the callback that receives the download percentage.
    /// </summary>
    public Task DownloadAsync(IProgress<int> progress, CancellationToken cancellationToken) =>
        _manager is null || _update is null
            ? Task.CompletedTask
            : _manager.DownloadUpdatesAsync(_update, progress.Report, cancellationToken);

    public void ApplyAndRestart()
    {
        if (_manager is not null && _update is not null)
        {
            _manager.ApplyUpdatesAndRestart(_update.TargetFullRelease);
        }
    }
}
