/*
 * Treats a using block as one compound undo step: the constructor begins it on the undo manager
 * and Dispose ends it.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SoftMotion
{
    class CompoundUndoAction : IDisposable
    {
        readonly IUndoManager m_um;

        public CompoundUndoAction(IUndoManager um, string stDescription)
        {
            m_um = um;
            m_um.BeginCompoundAction(stDescription);
        }

        public void Dispose()
        {
            m_um.EndCompoundAction();
        }
    }
}
