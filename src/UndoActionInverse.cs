/*
 * Wraps an undoable action and swaps its directions, so Redo runs the inner Undo and Undo runs the
 * inner Redo. DisableSoftMotion uses this to apply the enabling actions backwards.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SoftMotion
{
    class UndoActionInverse : IUndoableAction
    {
        readonly IUndoableAction m_action;

        public UndoActionInverse(IUndoableAction action)
        {
            if (action == null) throw new ArgumentNullException("action");
            m_action = action;
        }

        #region IUndoableAction Members

        public string Description
        {
            get { return "Inverse of " + m_action.Description; }
        }

        public bool Merge(IUndoableAction action)
        {
            return false;
        }

        public object Redo()
        {
            return m_action.Undo();
        }

        public object Undo()
        {
            return m_action.Redo();
        }

        #endregion
    }
}
