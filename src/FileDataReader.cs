using System.Collections.Generic;

/// <summary>
/// Builds the names of the files a manager saves to and restores from.
/// </summary>
public class FileDataReader
{
    private const string FILE_EXTENSION = ".dat";

    /// <summary>
    /// A manager with a fixed file has exactly one: the base name followed by the track suffix,
    /// for example "_track" and "_st" give "_track_st.dat". Its position in the list (0) is the
    /// index passed to SaveContent and RestoreContent.
    /// </summary>
    public List<string> FileNameFixed(string baseName, string suffix)
    {
        return new List<string> { baseName + suffix + FILE_EXTENSION };
    }
}
