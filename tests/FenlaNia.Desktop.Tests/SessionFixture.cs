using FenlaNia.Desktop.Services;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.Tests;

/// <summary>CareerSessionServices over saves in a temp folder and the shipped pack.</summary>
public sealed class SessionFixture : IDisposable
{
    /// <summary>
    /// One temp root per fixture. Each service gets a subfolder, and Dispose deletes them all.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("fenlania-desktop-").FullName;

    /// <summary>A service over a new saves folder (the shipped pack).</summary>
    public CareerSessionService CreateService() =>
        new(new SaveGameManager(Path.Combine(Root, Guid.NewGuid().ToString("N"))), PackDirectory());

    /// <summary>A new career (the pack's first club, seed 42) in a new saves folder.</summary>
    public (CareerSessionService Service, string SaveId) NewCareer()
    {
        var service = CreateService();
        var club = service.LoadClubPack().Clubs[0];
        // A fixed seed of 42 makes every new career the same.
        var career = service.CreateCareer(new NewCareerOptions("Carreira Teste", "Técnico Teste", club.Id, 42UL));
        return (service, career.Summary.SaveId);
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);

    /// <summary>The pack the program ships: 002_FenlaNiaDesktop/packs/brasileirao-base beside FenlaNia.sln.</summary>
    private static string PackDirectory()
    {
        // Walks up from the test binaries to the folder holding FenlaNia.sln. It throws once the
        // file-system root is passed without finding it.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "FenlaNia.sln")))
            {
                return Path.Combine(dir.FullName, "002_FenlaNiaDesktop", "packs", "brasileirao-base");
            }
        }

        throw new DirectoryNotFoundException("FenlaNia.sln not found above " + AppContext.BaseDirectory);
    }
}
