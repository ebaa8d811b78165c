using System;

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// The SoftMotion version of the primary project before and after a change; either may be null
    /// for "not set".
    /// </summary>
    public class SoftMotionVersionChangeEventArgs : EventArgs
    {
        readonly Version m_vOld;
        readonly Version m_vNew;

        public SoftMotionVersionChangeEventArgs(Version vOld, Version vNew)
        {
            m_vOld = vOld;
            m_vNew = vNew;
        }

        public Version Old { get { return m_vOld; } }
        public Version New { get { return m_vNew; } }
    }
}
