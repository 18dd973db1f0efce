namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
}
