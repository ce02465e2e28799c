using System;
using System.IO;
using Unosquare.FFME.Common;

namespace VELSAZO.Editor.Models
{
    /// <summary>
    /// A media file on disk, as the preview opens it.
    /// </summary>
    public class FileInputStream : IMediaInputStream
    {
        public FileInputStream(string path)
        {
            StreamUri = new Uri(Path.GetFullPath(path));
        }

        public Uri StreamUri { get; }
    }
}
