/*
 * Saves uploaded chunks into a per-user subfolder of the base handler's target folder, named by
 * the UserId query parameter. GetTargetFolder builds that path and throws if it resolves outside
 * the base folder. SaveChunkData creates the folder before the base class writes each chunk.
 */
using System;
using System.IO;
using System.Web.UI;
using Telerik.Windows;
using System.Web.UI.WebControls;

public class RadSilverlightUploadHandler : RadUploadHandler
{
    public RadSilverlightUploadHandler()
        : base()
    {
    }

    public override string GetTargetFolder()
    {
        var Result = base.GetTargetFolder();
        var CurrentUserID = GetQueryParameter("UserId");
        // The suffix check keeps the id from being appended twice: for UserId 42, a target already
        // ending in "\42" is returned unchanged.
        if (!String.IsNullOrEmpty(CurrentUserID) && !Result.EndsWith(Path.DirectorySeparatorChar + CurrentUserID))
        {
            var UserFolder = Result + Path.DirectorySeparatorChar + CurrentUserID;
            if (!IsWithinFolder(Result, UserFolder))
            {
                throw new InvalidOperationException("The user folder must be located inside the target folder.");
            }
            Result = UserFolder;
        }
        return Result;
    }

    private static bool IsWithinFolder(string baseFolder, string path)
    {
        var BaseFullPath = Path.GetFullPath(baseFolder + Path.DirectorySeparatorChar);
        var FullPath = Path.GetFullPath(path);
        return FullPath.StartsWith(BaseFullPath, StringComparison.OrdinalIgnoreCase);
    }

    private bool PrepareStorageFolder()
    {
        var Result = GetTargetFolder();
        if (!Directory.Exists(Result))
        {
            Directory.CreateDirectory(Result);
        }
        return Directory.Exists(Result);
    }

    public override bool SaveChunkData(string filePath, long position, byte[] buffer, int contentLength, out int savedBytes)
    {
        // The boolean result is ignored, so the base write runs even if the folder does not exist.
        PrepareStorageFolder();
        return base.SaveChunkData(filePath, position, buffer, contentLength, out savedBytes);
    }
}
