namespace FenlaNia.Engine.Contracts;

/// <summary>
/// Offensive, disciplinary, and territorial indicators for a match side.
/// </summary>
/// <param name="Goals">Goals scored by the team.</param>
/// <param name="PossessionPercent">Rounded possession percentage.</param>
/// <param name="Shots">All attacking attempts.</param>
/// <param name="ShotsOnTarget">Attempts that reached the target area.</param>
/// <param name="Corners">Corner kicks won.</param>
/// <param name="Fouls">Fouls committed by the team.</param>
/// <param name="YellowCards">Yellow cards received by the team.</param>
/// <param name="RedCards">Red cards received by the team.</param>
/// <param name="PenaltiesAwarded">Penalties awarded to the team.</param>
/// <param name="PenaltiesScored">Penalties successfully converted.</param>
/// <param name="Saves">Attempts defeated by the goalkeeper.</param>
/// <param name="BigChances">High-quality scoring chances.</param>
public sealed record TeamMatchStats(
    int Goals,
    double PossessionPercent,
    int Shots,
    int ShotsOnTarget,
    int Corners,
    int Fouls,
    int YellowCards,
    int RedCards,
    int PenaltiesAwarded,
    int PenaltiesScored,
    int Saves,
    int BigChances);
