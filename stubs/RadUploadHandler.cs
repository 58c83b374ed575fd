// Stand-in for the base class of the commercial upload library, which no package registry serves.
// It is not that library: it holds only the members that RadSilverlightUploadHandler calls, plus
// what ASP.NET calls, so that the real assembly of the same name can take its place.
// One POST per chunk: the file's name, the chunk's byte position and the target folder (relative
// to the site) come as query parameters, the chunk as the request body.
using System;
using System.IO;
using System.Web;

namespace Telerik.Windows
{
    public class RadUploadHandler : IHttpHandler
    {
        private const string FileNameParameter = "FileName";
        private const string PositionParameter = "Position";
        private const string TargetFolderParameter = "TargetFolder";

        private HttpContext context;

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            this.context = context;
            var fileName = Path.GetFileName(GetQueryParameter(FileNameParameter));
            var position = Convert.ToInt64(GetQueryParameter(PositionParameter));
            var buffer = context.Request.BinaryRead(context.Request.ContentLength);

            int savedBytes;
            SaveChunkData(Path.Combine(GetTargetFolder(), fileName), position, buffer, buffer.Length, out savedBytes);
            context.Response.ContentType = "text/plain";
            context.Response.Write(savedBytes);
        }

        public string GetQueryParameter(string name)
        {
            return context.Request.QueryString[name];
        }

        /// <summary>
        /// The physical folder of the client's target folder, with no trailing separator.
        /// </summary>
        public virtual string GetTargetFolder()
        {
            var folder = context.Server.MapPath("~/" + GetQueryParameter(TargetFolderParameter));
            return folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Writes the chunk at its position; the chunk at position 0 starts the file anew.
        /// </summary>
        public virtual bool SaveChunkData(string filePath, long position, byte[] buffer, int contentLength, out int savedBytes)
        {
            using (var file = new FileStream(filePath, position == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.Seek(position, SeekOrigin.Begin);
                file.Write(buffer, 0, contentLength);
            }
            savedBytes = contentLength;
            return true;
        }
    }
}
