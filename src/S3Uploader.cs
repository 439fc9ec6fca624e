/*
 * Builds upload keys and passes text and photo uploads on to ConnectionWrapper.Conn.
 */
using System;
using System.Text;

public class S3Uploader
{
    public static void UploadUserLocalFileToS3(string prefix, string dataStr)
    {
        // The folder argument is "", so the file goes under the generated key alone.
        string key = GetDebugFileNameToUploadToS3(prefix);
        ConnectionWrapper.Conn.UploadTextFileToS3(dataStr, key, "");
    }

    /// <summary>
    /// The key is the prefix, then the sync id if the user has one, then the current timestamp,
    /// joined by '_'. For example, prefix "log" with sync id "abc" gives
    /// "log_abc_&lt;timestamp&gt;", and without a sync id it gives "log_&lt;timestamp&gt;".
    /// </summary>
    public static string GetDebugFileNameToUploadToS3(string filePrefix)
    {
        StringBuilder strBuilder = new StringBuilder();
        strBuilder.Append(filePrefix);
        strBuilder.Append("_");

        if (!String.IsNullOrEmpty(User.UserInstance.SyncId))
        {
            strBuilder.Append(User.UserInstance.SyncId);
            strBuilder.Append("_");
        }

        strBuilder.Append(PSUtil.GetCurrentTimestamp());

        return strBuilder.ToString();
    }

    public static void UploadTextFileToS3(string content, string filename, string foldername)
    {
        ConnectionWrapper.Conn.UploadTextFileToS3(content, filename, foldername);
    }

    public static void UploadPhotoToServer(string filename, string foldername)
    {
        // The request flag is set before the guards, so it stays true even when the upload is held
        // back for lack of a sync id or skipped because one is already in progress.
        Game.UploadPhoto = true;
        if (String.IsNullOrEmpty(User.UserInstance.SyncId))
            return;
        if (Game.uploadPhotoInProgress)
            return;
        Game.uploadPhotoInProgress = true;
        ConnectionWrapper.Conn.UploadPhotoToS3(filename, foldername);
    }
}
