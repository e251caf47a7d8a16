namespace DiskSpaceCleaner.Services;

/// <summary>
/// Keeps whether the first-run tutorial was shown in the "TutorialShown" setting.
/// </summary>
public class TutorialService : ITutorialService
{
    private const string SettingKey = "TutorialShown";
    private readonly DatabaseService _databaseService;

    public TutorialService(DatabaseService databaseService)
    {
        _databaseService = databaseService;
    }

    /// <summary>
    /// Shown until the setting says "true".
    /// </summary>
    public async Task<bool> ShouldShowTutorialAsync() =>
        await _databaseService.GetSettingAsync(SettingKey) != "true";

    public Task MarkTutorialAsShownAsync() => _databaseService.SetSettingAsync(SettingKey, "true");

    public Task ResetTutorialAsync() => _databaseService.SetSettingAsync(SettingKey, "false");
}
