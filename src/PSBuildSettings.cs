/// <summary>
/// Settings fixed per build.
/// </summary>
public static class PSBuildSettings
{
    /// <summary>
    /// Suffix of the release track this build belongs to, added to the name of every save file so
    /// builds of different tracks on one device keep separate saves. "_st" is the staging track,
    /// the one whose servers this build uses.
    /// </summary>
    public const string PSGameEngineTrackSuffix = "_st";
}
