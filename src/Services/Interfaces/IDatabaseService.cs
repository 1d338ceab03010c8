namespace BoruSatisProgrami.Services.Interfaces;

/// <summary>
/// Implemented by DatabaseService; no member is called.
/// </summary>
public interface IDatabaseService
{
}
