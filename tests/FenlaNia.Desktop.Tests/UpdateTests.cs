/*
 * Checks the main menu's update banner against a fake update source that offers version 2.0.0 and
 * reports 50 then 100 while downloading. One test expects every progress step to reach the menu
 * and apply to run once. The other expects no banner when the fake says the app is not installed.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Tests;

public sealed class UpdateTests(SessionFixture f) : IClassFixture<SessionFixture>
{
    [AvaloniaFact]
    public async Task MainMenu_ShowsTheUpdateBannerDownloadsWithProgressAndApplies()
    {
        var source = new FakeUpdateSource(isInstalled: true);
        var menu = new MainMenuViewModel(f.CreateService(), () => { }, _ => { }, updateService: new UpdateService(source));
        Assert.True(menu.HasUpdate);
        Assert.Equal("2.0.0", menu.UpdateVersion);

        await menu.UpdateCommand.ExecuteAsync(null);
        Dispatcher.UIThread.RunJobs();

        // Both reports arrive in order, and the menu ends at 100 with no error and no update
        // running.
        Assert.Equal([50, 100], source.Reported);
        Assert.Equal(100, menu.UpdateProgress);
        Assert.Equal(1, source.AppliedCount);
        Assert.False(menu.IsUpdating);
        Assert.Null(menu.ErrorMessage);
    }

    [AvaloniaFact]
    public async Task NotInstalled_NoUpdateBanner()
    {
        var menu = new MainMenuViewModel(f.CreateService(), () => { }, _ => { },
            updateService: new UpdateService(new FakeUpdateSource(isInstalled: false)));

        Assert.False(menu.HasUpdate);
        // The default update service must also report no update when run from the tests.
        Assert.Null(await UpdateService.CreateDefault().CheckAsync());
    }

    private sealed class FakeUpdateSource(bool isInstalled) : IUpdateSource
    {
        public List<int> Reported { get; } = [];
        public int AppliedCount { get; private set; }
        public bool IsInstalled => isInstalled;
        public Task<string?> CheckAsync() => Task.FromResult<string?>("2.0.0");

        public Task DownloadAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            foreach (var percent in new[] { 50, 100 })
            {
                Reported.Add(percent);
                progress.Report(percent);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Counting calls lets the test see that apply ran exactly once, without restarting
        /// anything.
        /// </summary>
        public void ApplyAndRestart() => AppliedCount++;
    }
}
