using System;
using System.IO;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Pastas do jogo: saves na pasta de dados do usuário, packs ao lado do programa.
/// </summary>
public static class AppPaths
{
    public static string GetDefaultSavesBaseDirectory() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "FenlaNia", "saves");

    public static string ResolvePackDirectory(string packName) =>
        Path.Combine(AppContext.BaseDirectory, "packs", packName);
}
