/*
 * Reports SoftMotion messages. Write wraps text, object, project, position, length and severity in
 * a MessageSoftMotion and adds it to message storage under the given category.
 * MessageCatSoftMotion supplies one shared category with localized text and no icon.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SoftMotion
{
    #region monitor class Logging
    internal class Logging
    {
        public static void Write(string stMsg, Guid guid, int iProject, long lPosition, short sLength,
		                         Severity severity, IMessageCategory cat)
        {
            APEnvironment.MessageStorage.AddMessage(cat, new MessageSoftMotion(stMsg, guid, iProject, lPosition, sLength, severity));
        }
    }
    #endregion monitor class Logging

    #region the category (containing a resource entry)
    [TypeGuid("{207928E8-2075-49CD-A544-19BB1BC2D4E0}")]
    public class MessageCatSoftMotion : IMessageCategory
    {
        public string Text { get { return Strings.MessageCatSoftMotionText; } }
        public System.Drawing.Icon Icon { get { return null; } }
        /// <summary>
        /// Created once when the type is initialized; Inst returns this same instance to every
        /// caller.
        /// </summary>
        private static IMessageCategory s_inst = new MessageCatSoftMotion();
        public static IMessageCategory Inst { get { return s_inst; } }
    }
    #endregion

    #region the message object which collects the entries 
    public class MessageSoftMotion : IMessage
    {
        string m_stMsg;
        Guid m_objectGuid;
        int m_projectHandle;
        long m_position;
        Severity m_severity;
        short m_sLength;

        /// <summary>
        /// Values are stored as given and returned unchanged by the IMessage properties below.
        /// </summary>
        public MessageSoftMotion(string stMsg, Guid objectGuid, int projectHandle, long position, short sLength, Severity severity)
        {
            m_stMsg = stMsg;
            m_objectGuid = objectGuid;
            m_projectHandle = projectHandle;
            m_position = position;
            m_severity = severity;
            m_sLength = sLength;
        }
        #region IMessage Members
        public int ProjectHandle { get { return m_projectHandle; } }
        public Guid ObjectGuid { get { return m_objectGuid; } }
        public long Position { get { return m_position; } }
        /// <summary>
        /// Derived from the stored Position through PositionHelper.SplitPosition. Only the offset
        /// part is returned and the position part is discarded.
        /// </summary>
        public short PositionOffset
        {
            get
            {
                long position;
                short offset;
                PositionHelper.SplitPosition(this.Position, out position, out offset);
                return offset;
            }
        }
        public short Length { get { return m_sLength; } }
        public string Text { get { return m_stMsg; } }
        public Severity Severity { get { return m_severity; } }
        #endregion
    }
    #endregion
}
