namespace EvveTra.Studio.ViewModels.StudioPreferencesWindow
{
    /// <summary>
    /// When a changed setting takes effect, from at once to after a restart; a higher value wins
    /// over a lower one.
    /// </summary>
    public enum CantUseSettingSeverity
    {
        None,
        Reconnect,
        RestartProgram
    }

    public delegate void CantUseSettingUntilEventHandler(object sender, CantUseSettingEventArgs e);
}
