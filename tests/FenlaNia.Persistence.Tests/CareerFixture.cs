using FenlaNia.Core.Packs;

namespace FenlaNia.Persistence.Tests;

/// <summary>One career created from the shipped pack in a temp folder, shared by a test class.</summary>
public sealed class CareerFixture : IDisposable
{
    /// <summary>
    /// A fixed creation time keeps the created career the same on every run.
    /// </summary>
    public static readonly DateTime CreatedAt = new(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc);

    public CareerFixture()
    {
        // Root is a property initializer and runs before this body, so the saves folder path is
        // valid here.
        Pack = PackLoader.Load(PackDirectory());
        Manager = new SaveGameManager(Path.Combine(Root, "main"));
        Career = Manager.CreateCareer(
            new NewCareerOptions("Carreira Teste", "Técnico Teste", Pack.Clubs[0].Id, 42UL), Pack, CreatedAt);
    }

    public string Root { get; } = Directory.CreateTempSubdirectory("fenlania-persistence-").FullName;
    public ClubPack Pack { get; }
    public SaveGameManager Manager { get; }
    public CareerSaveSummary Career { get; }

    /// <summary>A new saves folder holding a copy of the career (or of its save in <paramref name="from"/>), for tests that change it.</summary>
    public SaveGameManager CopyCareer(int maxBackups = SaveGameManager.DefaultMaxBackupsPerCareer, SaveGameManager? from = null)
    {
        // The maxBackups value goes to the new manager. The from argument copies another manager's
        // save of the same career.
        var manager = new SaveGameManager(Path.Combine(Root, Guid.NewGuid().ToString("N")), maxBackups);
        Directory.CreateDirectory(manager.SavesDirectory);
        File.Copy((from ?? Manager).GetSaveFilePath(Career.SaveId), manager.GetSaveFilePath(Career.SaveId));
        return manager;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);

    /// <summary>The pack the program ships: 002_FenlaNiaDesktop/packs/brasileirao-base beside FenlaNia.sln.</summary>
    private static string PackDirectory()
    {
        // Walks up from the test binaries to FenlaNia.sln. It throws if none is found.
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
