/*
 * Keeps the media-library clips as one JSON list in vfiles.json. Save, Update and Remove each read
 * the whole list through GetAll, change it in memory and write all of it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Models
{
    /// <summary>
    /// A clip imported into the media library.
    /// </summary>
    public class VFile
    {
        private const string FileName = "vfiles.json";

        /// <summary>
        /// Given by Save.
        /// </summary>
        public int Id { get; set; }

        public string Resource { get; set; }

        public string Name { get; set; }

        public TimeSpan Duration { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double FrameRate { get; set; }

        public string VideoCodec { get; set; }

        public string AudioCodec { get; set; }

        public string Thumbnail { get; set; }

        /// <summary>
        /// Width over height; for example, 1920x1080 gives 1.777…, and a zero height gives 0
        /// instead of dividing by zero.
        /// </summary>
        public double AspectRatio => Height == 0 ? 0 : (double)Width / Height;

        public static List<VFile> GetAll()
        {
            return JsonStore.Load<List<VFile>>(FileName);
        }

        public void Save()
        {
            var all = GetAll();
            // The new id is one past the largest stored id; for example, ids 1, 2, 5 give 6, and
            // an empty list starts at 1. Save always appends, so saving the same object twice
            // stores two records under different ids.
            Id = all.Count == 0 ? 1 : all.Max(o => o.Id) + 1;
            all.Add(this);
            JsonStore.Save(FileName, all);
        }

        public void Update()
        {
            var all = GetAll();
            // FindIndex gives -1 when the id is not stored, and indexing with -1 throws, so Update
            // needs a clip that was saved before.
            all[all.FindIndex(o => o.Id == Id)] = this;
            JsonStore.Save(FileName, all);
        }

        public void Remove()
        {
            var all = GetAll();
            // An id that is not stored leaves the list unchanged, but the file is still rewritten.
            all.RemoveAll(o => o.Id == Id);
            JsonStore.Save(FileName, all);
        }
    }
}
