namespace dravevio.Windows.Services
{
    /// <summary>
    /// The settings service shared by the whole application, where ISettingsService gives each
    /// caller its own instance.
    /// </summary>
    public interface ISettingsServiceSingleton : ISettingsService
    {
    }
}
