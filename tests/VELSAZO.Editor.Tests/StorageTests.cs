/*
 * Tests the project (Voe) and clip (VFile) stores: how the timeline length follows the entries, a
 * save-open-save round trip of a project, and the id, update and remove rules of the clip list.
 * They write to the shared stored files.
 */
using System;
using System.Linq;
using VELSAZO.Editor.Entities;
using VELSAZO.Editor.Models;
using Xunit;

namespace VELSAZO.Editor.Tests
{
    public class StorageTests
    {
        [Fact]
        public void MaxTimeFollowsTheEntries()
        {
            var voe = Voe.Empty;
            var raised = 0;
            voe.PropertyChanged += (s, e) => raised += e.PropertyName == nameof(Voe.MaxTime) ? 1 : 0;
            // For video, In and Out bound the part of the clip that is used, so this entry lasts
            // 12 - 2 = 10 s from Start 0. For a word, Out is its length, so it ends at 8 + 5 = 13
            // s.
            var video = new VideoEntry { Id = "v", Start = TimeSpan.Zero, In = TimeSpan.FromSeconds(2), Out = TimeSpan.FromSeconds(12) };
            var word = new WordEntry { Id = "w", Start = TimeSpan.FromSeconds(8), Out = TimeSpan.FromSeconds(5) };
            voe.AddEntryVideo(video, true);
            voe.AddEntryWord(word);
            // MaxTime is the latest end among the entries, here 13 s from the word.
            Assert.Equal(TimeSpan.FromSeconds(13), voe.MaxTime);
            Assert.Equal(new Entry[] { word }, voe.Tracks[word.TrackIndex].Entries);

            // Removing a clone still empties Words, so RemoveEntry matches the entry by Id, not by
            // reference.
            voe.RemoveEntry(word.Clone());
            Assert.Empty(voe.Words);
            Assert.Equal(TimeSpan.FromSeconds(10), voe.MaxTime);

            // Changing Out on the entry object itself updates MaxTime to 6 - 2 = 4 s.
            video.Out = TimeSpan.FromSeconds(6);
            Assert.Equal(TimeSpan.FromSeconds(4), voe.MaxTime);
            // One event for each change of MaxTime: the video add, the word add, the removal and
            // the new Out.
            Assert.Equal(4, raised);
        }

        [Fact]
        public void ProjectIsSavedOpenedAndRemoved()
        {
            var voe = Voe.Empty;
            voe.Name = "p";
            voe.AddEntryVideo(new VideoEntry { Id = "v", Resource = "a.mp4", Out = TimeSpan.FromSeconds(3) }, true);
            voe.AddEntryWord(new WordEntry { Id = "w", Text = "你好", Out = TimeSpan.FromSeconds(1) });
            Voe.UpsertVoe(voe);
            Assert.False(voe.IsEmpty);

            // As the editor opens a project: a new empty one filled from the stored one.
            var stored = Voe.LoadVoe().Single(o => o.Id == voe.Id);
            var opened = Voe.Empty;
            opened.Id = stored.Id;
            opened.InitTimeLine();
            stored.Videos.ForEach(o => opened.AddEntryVideo(o, false));
            stored.Words.ToList().ForEach(opened.AddEntryWord);
            // Saving the opened project under the same Id replaces the stored one, so Single below
            // finds exactly one match.
            Voe.UpsertVoe(opened);

            var reopened = Voe.LoadVoe().Single(o => o.Id == voe.Id);
            Assert.Equal("a.mp4", reopened.Videos.Single().Resource);
            Assert.Equal("你好", reopened.Words.Single().Text);

            Voe.RemoveVoe(voe.Id);
            Assert.DoesNotContain(Voe.LoadVoe(), o => o.Id == voe.Id);
        }

        [Fact]
        public void ClipIsSavedUpdatedAndRemoved()
        {
            var file = new VFile { Name = "a.mp4", Duration = TimeSpan.FromSeconds(3) };
            file.Save();
            var other = new VFile { Name = "b.mp4" };
            other.Save();
            // Each Save gives a new id, one past the largest stored.
            Assert.NotEqual(file.Id, other.Id);

            file.Thumbnail = "small.png";
            file.Update();
            Assert.Equal("small.png", VFile.GetAll().Single(o => o.Id == file.Id).Thumbnail);

            // Both clips are removed, so the shared vfiles.json is left as it was found.
            file.Remove();
            other.Remove();
            Assert.DoesNotContain(VFile.GetAll(), o => o.Id == file.Id || o.Id == other.Id);
        }
    }
}
