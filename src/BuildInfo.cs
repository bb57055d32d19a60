namespace OdinsHearth;

/// <summary>
/// The version the plugin is known by, kept apart from the metadata attribute on Plugin
/// (which can only take a constant).
/// </summary>
internal static class BuildInfo
{
    /// <summary>
    /// Referenced by the plugin attribute, so it has to stay a compile-time constant.
    /// </summary>
    public const string Version = "0.1.5";
}
