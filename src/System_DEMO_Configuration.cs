/*
 * Implements IMalNodeExtension for a system node with empty lifecycle hooks, so creation, load and
 * deletion change nothing; the class only keeps the node handed to it through MalNode in the
 * malNode field.
 */
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace MAIv2MAL
{
    /// <summary>
    /// configuration part for system node
    /// </summary>
    public class System_DEMO_Configuration : IMalNodeExtension
    {
        #region implement IMalNodeExtension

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
                return malNode;
            }
            set
            {
                malNode = value;
            }
        }

        private IMalNode malNode;

        #endregion
    }
}
