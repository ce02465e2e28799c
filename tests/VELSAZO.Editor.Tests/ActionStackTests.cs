/*
 * Tests the static undo/redo stack. The constructor empties it first, redoing everything and then
 * undoing with false, because the stack's state carries over between tests.
 */
using System.Collections.Generic;
using VELSAZO.Editor.Entities;
using VELSAZO.Editor.Utils;
using Xunit;
using static VELSAZO.Editor.Utils.ActionStack;

namespace VELSAZO.Editor.Tests
{
    public class ActionStackTests
    {
        public ActionStackTests()
        {
            while (ActionStack.CanRedo()) ActionStack.Redo();
            while (ActionStack.CanUndo()) ActionStack.Undo(false);
        }

        /// <summary>
        /// Each action is paired with the cause that Redo reports after an undo; for example,
        /// undoing AddVideo and redoing gives RemoveVideo, while ChangeWord maps to itself.
        /// </summary>
        [Theory]
        [InlineData(EditAction.AddVideo, EditAction.RemoveVideo)]
        [InlineData(EditAction.RemoveVideo, EditAction.AddVideo)]
        [InlineData(EditAction.AddWord, EditAction.RemoveWord)]
        [InlineData(EditAction.RemoveWord, EditAction.AddWord)]
        [InlineData(EditAction.CutApart, EditAction.RemoveCutApart)]
        [InlineData(EditAction.ChangeWord, EditAction.ChangeWord)]
        public void RedoTakesTheUndoBack(EditAction cause, EditAction redoCause)
        {
            var entries = new List<Entry> { new WordEntry { Id = "a" }, new WordEntry { Id = "b" } };
            ActionStack.SaveState(cause, entries);
            Assert.True(ActionStack.CanUndo());
            Assert.False(ActionStack.CanRedo());

            Assert.Equal(cause, ActionStack.Undo(true).Cause);
            Assert.False(ActionStack.CanUndo());
            Assert.True(ActionStack.CanRedo());

            var redo = ActionStack.Redo();
            Assert.Equal(redoCause, redo.Cause);
            // Redo hands back the very list that was saved, not a copy, which Assert.Same checks.
            Assert.Same(entries, redo.Entries);
            Assert.False(ActionStack.CanRedo());
            // The redone state goes back on the undo side under its original cause.
            Assert.Equal(cause, ActionStack.Undo(true).Cause);
        }

        [Fact]
        public void UndoWithoutRedoLeavesNothingToRedo()
        {
            ActionStack.SaveState(EditAction.AddWord, new List<Entry>());
            ActionStack.Undo(false);
            // Undo(false) records nothing to redo, which is why the constructor uses it to clear
            // the stack.
            Assert.False(ActionStack.CanRedo());
        }
    }
}
