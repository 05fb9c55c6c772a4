/*
 * Keeps undo and redo stacks of changesets, each holding a UI element and the value it had before
 * a change. Undo pops a changeset, pushes the element's current value onto the redo stack and
 * restores the saved value through SetValueForUndo. Redo mirrors this, so entries move back and
 * forth between the two stacks. A static reset flag marks incoming changesets, so a group of reset
 * changes can be recognised at the top of either stack.
 */
using System.Collections.Generic;
using System.Windows;

namespace UI_Engine
{
    internal class ChangeHistory
    {
        /// <summary>
        /// Static and shared by every history; while true, each changeset added is marked as part
        /// of a reset.
        /// </summary>
        public static bool isReset = false;
        // Internal:
        internal void Reset()
        {
            UndoStack.Clear();
            RedoStack.Clear();
        }

        internal Changeset Peek
        {
            get
            {
                // Stack.Peek throws InvalidOperationException on an empty stack, so check CanUndo
                // first.
                return UndoStack.Peek();
            }
        }

        internal bool CanDoGroupUndo
        {
            get
            {
                // CanUndo is tested first, so Peek is never called on an empty stack.
                return CanUndo && UndoStack.Peek().isReset;
            }
        }

        internal bool CanDoGroupRedo
        {
            get
            {
                return CanRedo && RedoStack.Peek().isReset;
            }
        }

        internal bool CanUndo
        {
            get
            {
                return UndoStack.Count > 0;
            }
        }

        internal bool CanRedo
        {
            get
            {
                return RedoStack.Count > 0;
            }
        }

        internal void Undo()
        {
            if (CanUndo)
            {
                Changeset change = UndoStack.Pop();
                if (change != null)
                {
                    // Captures the current value before restoring, so Redo can return to it; the
                    // reset mark travels with the entry.
                    Changeset opposite = new Changeset(change.UIElement, change.UIElement.Bean.Value, change.isReset);
                    RedoStack.Push(opposite);
                    change.UIElement.BeanContainer.Bean.SetValueForUndo(change.ValueBeforeChange);
                }
                printUndoStack();
                printRendoStack();
            }
        }

        internal void Redo()
        {
            if (CanRedo)
            {
                Changeset change = RedoStack.Pop();
                if (change != null)
                {
                    Changeset opposite = new Changeset(change.UIElement, change.UIElement.Bean.Value, change.isReset);
                    UndoStack.Push(opposite);
                    change.UIElement.BeanContainer.Bean.SetValueForUndo(change.ValueBeforeChange);
                }
                printUndoStack();
                printRendoStack();
            }
        }

        internal void AddToUndoStack(Changeset changeset)
        {
            AddToUndoStack(changeset, false);
        }

        internal void AddToUndoStack(Changeset changeset, bool isFromPopUp)
        {
            // Only a true flag is copied, so a changeset that is already marked as a reset stays
            // marked.
            if (isReset)
                changeset.isReset = isReset;
           // Added the below validation for 11030(undo operation added to stack when user resets the value using -> round dropdown)
            if (Application.Current.MainWindow.IsActive|isFromPopUp) // ensure pushes happen only inside the Application
            {
                // Changesets without an element or without a previous value are dropped.
                if (changeset != null && changeset.UIElement != null && changeset.ValueBeforeChange != null)
                {
                    UndoStack.Push(changeset);
                    // A new edit invalidates the redo path, so all redo entries are discarded.
                    RedoStack.Clear();
                }
            }
        }

        private void printUndoStack()
        {
            if (CanUndo)
            {
                foreach (Changeset change in UndoStack.ToArray())
                {
                }
            }
        }

        private void printRendoStack()
        {
            if (CanRedo)
            {
                foreach (Changeset change in RedoStack.ToArray())
                {
                }
            }
        }

        // Members
        private readonly Stack<Changeset> UndoStack = new Stack<Changeset>();
        private readonly Stack<Changeset> RedoStack = new Stack<Changeset>();

    }
}
