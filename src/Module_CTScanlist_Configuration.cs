using System;
using System.Collections.Generic;

using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace MAIv2MAL
{
    /// <summary>Configuration module subtree helper class.</summary>
    public class Module_CTScanlist_Configuration : IMalNodeExtension
    {
        /// <summary>Private MAL reference to system MALnode.</summary>
        private IMalNode malNode;

        /// <summary>Used to count which node causes the error.</summary>
        private UInt16 m_LastStatusInfo = 0;

        #region Public helper methods

        /// <summary>Clears all dynamic node status errors within subtree.</summary>
        public void ClearStatusErrors()
        {
            // m_LastStatusInfo is both the number of entries added and the next id, so ids 0 to
            // m_LastStatusInfo-1 are exactly the ones this class added.
            if (m_LastStatusInfo == 0)
                return;
            for (UInt16 infocount = 0; infocount < m_LastStatusInfo; infocount++)
            {
                malNode.RemoveStatus(infocount);
            }
            m_LastStatusInfo = 0;
        }

        /// <summary>Adds a dynamic node status error.</summary>
        /// <param name="s">The error text.</param>
        public void AddStatusError(string s)
        {
            // Ids are handed out in order, so ClearStatusErrors can remove them all again; errors
            // and warnings share one counter.
            malNode.AddStatusError(m_LastStatusInfo, s);
            m_LastStatusInfo++;
        }

        /// <summary>Adds a dynamic node status warning.</summary>
        /// <param name="s">The warning text.</param>
        public void AddStatusWarning(string s)
        {
            malNode.AddStatusWarning(m_LastStatusInfo, s);
            m_LastStatusInfo++;
        }

        #endregion

        #region IMalNodeExtension Members

        public void InitAfterUserCreate()
        {
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
        }

        public IMalNode MalNode
        {
            get
            {
                return this.malNode;
            }
            set
            {
                this.malNode = value;
            }
        }
        #endregion

        internal void RemoveCounters(System.Collections.IList valueList)
        {
            foreach (IMalNode node in valueList)
            {
                malNode.RemoveComponent(node);
            }
        }
    }
}
