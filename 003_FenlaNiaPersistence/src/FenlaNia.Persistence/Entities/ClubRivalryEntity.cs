using System;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Rivalidade regional salva para exibição.
/// Par não direcionado: sempre guardados com ClubAId &lt; ClubBId.
/// </summary>
public sealed class ClubRivalryEntity
{
    public int ClubAId { get; set; }
    public int ClubBId { get; set; }

    public ClubEntity? ClubA { get; set; }
    public ClubEntity? ClubB { get; set; }

    public static ClubRivalryEntity Create(int club1Id, int club2Id)
    {
        if (club1Id == club2Id)
        {
            throw new ArgumentException($"Um clube não pode ser rival de si mesmo (Id={club1Id}).");
        }

        return new ClubRivalryEntity
        {
            ClubAId = Math.Min(club1Id, club2Id),
            ClubBId = Math.Max(club1Id, club2Id)
        };
    }
}
