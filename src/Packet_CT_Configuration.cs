/*
 * Configures a counter-channel node as the extension of an IMalNode. When a user creates the node,
 * it sets SyncToAD and takes the next free hardware channel number. It then names the node and
 * turns on one mode tab from the system's per-channel type preset. It checks a requested channel
 * number against the device's counter channel count. Its list actions open a counter-mode dialog
 * for exactly one node, or recreate each node under the other parent (system root or first
 * CTChannelController) and copy its parameters.
 */
namespace MAIv2MAL 
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using IPETRONIK.IPEmotion.Acquisition.MalApi;
    using MAIv2MAL.Configuration;

    public class Packet_CT_Configuration : IMalNodeExtension
    {
        #region Class Data ..........................................................................

        /// <summary>
        /// Assigned through MalNode; every method reads the node and its MalSystem through this
        /// field.
        /// </summary>
        private IMalNode malNode;
        /// <summary>
        /// Set by FlipChannelController only around the AddComponent call and reset in a finally
        /// block; while true, InitAfterUserCreate on this instance returns without changing
        /// parameters.
        /// </summary>
        private bool SwitchingCController = false;
        /// <summary>
        /// Raised on the destination node's extension for the whole parameter copy in
        /// FlipChannelController, and lowered in a finally block even if a copy throws.
        /// </summary>
        private bool m_bInternalCounterValidation = false;

        #endregion ..................................................... Class Data
        #region OnCreating Methods ......................................................................

        public void InitAfterUserCreate()
        {
            if (this.SwitchingCController)
            {
                return;
            }

            // True only when the node hangs directly under the system, false when it sits under a
            // channel controller.
            this.malNode.SetParameter("SyncToAD", this.malNode.ParentMalNode == this.malNode.MalSystem);

            uint AIChannelNo = MAI2MALHelper.GetNextFreeHWChannelNumber(this.malNode.MalSystem, "PacketCT", true);
            SetHardwareChannelAndEnableControls(AIChannelNo);
        }

        public void SetHardwareChannelAndEnableControls(uint AIChannelNo)
        {
            this.malNode.SetParameter("HardwareChannelNumber", AIChannelNo);
            // The name is the resource prefix followed by the number, so channel 3 ends in "3".
            this.malNode.Name = MAI2MALHelper.GetResString("PacketCTName") + AIChannelNo.ToString();

            // The preset holds one hex entry per channel index, separated by semicolons; a channel
            // index past the last entry leaves every mode flag unset.
            String[] strTypes2CheckArray = Convert.ToString(this.malNode.MalSystem.GetParameter("CounterChannelTypePreset")).Split(';');
            if (AIChannelNo < strTypes2CheckArray.Length)
            {
                // Entries parse as base 16 and are truncated to a byte; an entry of "5" gives
                // 0x05, which has both 0x04 and 0x01, and only impulse is set because it is tested
                // first.
                byte chTypeGain = (byte)Convert.ToUInt32(strTypes2CheckArray[AIChannelNo], 16);
                if ((chTypeGain & 0x04) != 0) // 0x04
                {
                    malNode.SetParameter("IsImpulse", true);
                    malNode.SetParameter("EnableTabImpulse", true);
                }
                else if ((chTypeGain & 0x01) != 0) // 0x01 -> incremental
                {
                    malNode.SetParameter("IsIncremental", true);
                    malNode.SetParameter("EnableTabIncremental", true);
                }
                else if ((chTypeGain & 0x08) != 0) // 0x08 -> incremental_extflow
                {
                    malNode.SetParameter("IsIncrementalExtTime", true);
                    malNode.SetParameter("EnableTabIncrementalExtTime", true);
                }
            }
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

        #endregion ...................................... OnCreating Methods

        public void CounterModeChanged(MalParameterData newData) { }


        public string ValidateCounterMode(MalParameterData newData)
        {
            string strError = string.Empty;

            return strError;
        }

        public string ValidateExHardwareChannelNumber(MalParameterData newData)
        {
            // DeviceHandle values above 19999 skip the count check and report no error.
            if (Convert.ToUInt32(this.malNode.MalSystem.GetParameter("DeviceHandle")) > 19999) // Check if it is no Simulation!!!
            {
                return string.Empty;
            }

            uint deviceCTChCnt = Convert.ToUInt32(this.malNode.MalSystem.GetParameter("CTChannelCount"));
            // A value equal to the count passes: with 4 channels, 4 is accepted and 5 returns the
            // formatted error.
            if (deviceCTChCnt < Convert.ToUInt32(newData.Value))
            {
                return String.Format(
                        MAI2MALHelper.GetResString("CTChannelNotAvaliable"),
                        Convert.ToUInt32(newData.Value));
            }

            return string.Empty;
        }


        public void ChangeCounterMode(IList valueList)
        {
            // The dialog edits a single node, so empty or multiple selections only show an error.
            if (valueList.Count != 1) 
            {
                MessageBox.Show(MAI2MALHelper.GetResString("MultipleChannelsSeletedError"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
                return;
            }

            FormChangeCounterMode frm = new FormChangeCounterMode(valueList[0] as IMalNode);
            
            frm.ShowDialog();
        }


        public void FlipChannelController(IList valueList)
        {
            try
            {
                foreach (IMalNode srcMalNode in valueList)
                {
                    IMalNode dstMalNode = null;
                    IMalNode ParentctController = srcMalNode.ParentMalNode;

                    this.SwitchingCController = true;
                    try
                    {
                        // Nodes under the system move to a controller; nodes under a controller
                        // move to the system root.
                        if (srcMalNode.ParentMalNode == srcMalNode.MalSystem)
                        {
                            List<IMalNode> ctCntChControllers = srcMalNode.MalSystem.GetChildListOfType("CTChannelController", false);
                            // With no CTChannelController, this node is skipped; the finally block
                            // still clears the flag.
                            if(ctCntChControllers.Count == 0)
                            {
                                continue;
                            }
                            // Only the first controller found receives moved nodes.
                            dstMalNode = ctCntChControllers[0].AddComponent(srcMalNode.TypeName);
                        }
                        else
                        {
                            dstMalNode = srcMalNode.MalSystem.AddComponent(srcMalNode.TypeName);
                        }
                    }
                    finally
                    {
                        this.SwitchingCController = false;
                    }

                    (dstMalNode.Extension as Packet_CT_Configuration).m_bInternalCounterValidation = true;
                    // Parameters are copied onto the newly added node, which may already hold
                    // values from its own creation.
                    try
                    {
                        // Clone all parameters except 'SyncToAD'
                        List<string> parlst = srcMalNode.GetParameterList();
                        foreach (string parameter in parlst)
                        {
                            object val = srcMalNode.GetParameter(parameter);
                            // SyncToAD is not copied, so the destination keeps its own value
                            // instead of the source's root-or-controller setting.
                            if ("SyncToAD".Equals(parameter))
                            {
                                continue;
                            }
                            dstMalNode.SetParameter(parameter, val);
                        }
                    }
                    finally
                    {
                        (dstMalNode.Extension as Packet_CT_Configuration).m_bInternalCounterValidation = false;
                    }

                    // Fix name
                    dstMalNode.Name = srcMalNode.Name;

                    // Remove the old one
                    ParentctController.RemoveComponent(srcMalNode);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; nodes handled before it stay moved, and the rest are
                // left as they were.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
