using System.Collections.Generic;
using VELSAZO.Editor.Entities;

namespace VELSAZO.Editor.Utils
{
    /// <summary>
    /// Undo and redo of the timeline's edits. A state that is undone goes onto the redo stack as
    /// its opposite edit, and a state that is redone goes back onto the undo stack the same way.
    /// </summary>
    public static class ActionStack
    {
        public enum EditAction
        {
            AddVideo,
            RemoveVideo,
            AddWord,
            RemoveWord,
            CutApart,
            RemoveCutApart,
            ChangeWord
        }

        public class ActionState
        {
            public ActionState(EditAction cause, List<Entry> entries)
            {
                Cause = cause;
                Entries = entries;
            }

            public EditAction Cause { get; }

            public List<Entry> Entries { get; }
        }

        private static readonly Stack<ActionState> undoStates = new Stack<ActionState>();
        private static readonly Stack<ActionState> redoStates = new Stack<ActionState>();

        public static void SaveState(EditAction cause, List<Entry> entries)
        {
            undoStates.Push(new ActionState(cause, entries));
        }

        /// <summary>
        /// With canRedo the undone edit can be redone.
        /// </summary>
        public static ActionState Undo(bool canRedo)
        {
            var state = undoStates.Pop();
            if (canRedo)
            {
                redoStates.Push(new ActionState(Opposite(state.Cause), state.Entries));
            }
            return state;
        }

        public static ActionState Redo()
        {
            var state = redoStates.Pop();
            undoStates.Push(new ActionState(Opposite(state.Cause), state.Entries));
            return state;
        }

        public static bool CanUndo()
        {
            return undoStates.Count > 0;
        }

        public static bool CanRedo()
        {
            return redoStates.Count > 0;
        }

        /// <summary>
        /// The edit that takes the given one back; a word change is its own opposite.
        /// </summary>
        private static EditAction Opposite(EditAction cause)
        {
            switch (cause)
            {
                case EditAction.AddVideo: return EditAction.RemoveVideo;
                case EditAction.RemoveVideo: return EditAction.AddVideo;
                case EditAction.AddWord: return EditAction.RemoveWord;
                case EditAction.RemoveWord: return EditAction.AddWord;
                case EditAction.CutApart: return EditAction.RemoveCutApart;
                case EditAction.RemoveCutApart: return EditAction.CutApart;
                default: return cause;
            }
        }
    }
}
