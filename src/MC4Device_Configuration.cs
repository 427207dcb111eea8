/*
 * Sets up an MC4 device node and keeps its channel children, status list and device-side settings
 * consistent as the user edits it. After the user creates the node, every AD, counter, analog-out,
 * digital and PWM child gets a running hardware channel number, and counter children also get
 * their type and mode from a preset string. Later parameter-change and click handlers either show
 * or hide channels, or pack a setting into a small byte buffer and send it through ExecuteCommand.
 * They then read the reply from the same buffer. The internal helpers derive sampling flags from
 * how many channels are active, add or remove PID controller modules, and read DIO directions back
 * from the device.
 */
using System;
using System.Collections.Generic;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using System.Windows.Forms;
using MAIv2MAL.Configuration;

namespace MAIv2MAL
{
    public class MC4Device_Configuration : IMalNodeExtension
    {
        /// <summary>
        /// Count of status entries added through AddStatusError and AddStatusWarning, which is also
        /// the index the next entry gets. ClearStatusErrors uses it to remove indices 0 up to
        /// count-1.
        /// </summary>
        private UInt16 m_LastStatusInfo;
        IMalNode malNode;

        /// <summary>
        /// Clears only entries this class numbered itself. After three adds, indices 0, 1 and 2 are
        /// removed and the counter restarts at 0.
        /// </summary>
        public void ClearStatusErrors()
        {
            if (m_LastStatusInfo == 0)
                return;
            for (ushort k = 0;k < m_LastStatusInfo;k++ )
            {
                malNode.RemoveStatus(k);
            }
            m_LastStatusInfo = 0;
        }

        /// <summary>
        /// Each entry takes the current counter as its index and then bumps it, so errors and
        /// warnings share one numbering sequence.
        /// </summary>
        public void AddStatusError(string s)
        {
            malNode.AddStatusError(m_LastStatusInfo,s);
            m_LastStatusInfo++;
        }
        public void AddStatusWarning(string s)
        {
            malNode.AddStatusWarning(m_LastStatusInfo, s);
            m_LastStatusInfo++;
        }

        #region IMalNodeExtension Members

        /// <summary>
        /// MC4Custom nodes keep their children's numbering and names as they are. Every other type
        /// is renumbered.
        /// </summary>
        public void InitAfterUserCreate()
        {
            if(malNode.TypeName != "MC4Custom")
                SetContinousChannelNumbers();
            // -1 is the value the tree index holds right after user creation.
            LastDevindexInTree = -1;
        }

        public void InitAfterLoad()
        {

        }

        /// <summary>
        /// Numbers each channel group from 0 on its own and appends that number to the child's
        /// name, so "AD" becomes "AD 0". Calling this twice would append a second number.
        /// </summary>
        private void SetContinousChannelNumbers()
        {
            List<IMalNode> channelList;
            int adIdx;
            channelList = malNode.GetChildListOfType("PacketAD", false);
            //ADNodes
            for (adIdx = 0; adIdx < channelList.Count; adIdx++)
            {
                channelList[adIdx].SetParameter("HardwareChannelNumber", adIdx);
                // Oversampling is forced to 0 for every AD child, whatever it was before.
                channelList[adIdx].SetParameter("OversamplingMode", 0);//hardcoded
                channelList[adIdx].Name = channelList[adIdx].Name + " " + adIdx.ToString();
            }
            //CTNodes
            string ctActiveTypes = Convert.ToString( malNode.GetParameter("CounterChannelTypePreset"));
            // The preset holds one hex counter type per channel, separated by semicolons. Channels
            // beyond the list, or all channels when the preset is empty, keep their current types.
            string[] counterString = ctActiveTypes.Split(';');
            channelList = malNode.GetChildListOfType("PacketCT", false);
            int ctIdx;
            for (ctIdx = 0; ctIdx < channelList.Count; ctIdx++)
            {
                UInt16 ctType;
                int bitPos;
                channelList[ctIdx].SetParameter("HardwareChannelNumber", ctIdx);
                channelList[ctIdx].Name = channelList[ctIdx].Name + " " + ctIdx.ToString();
                if (!String.IsNullOrEmpty(ctActiveTypes) && counterString.Length > ctIdx)
                {
                    // The string is parsed as base 16 and throws on text that is not hex. For
                    // example, "0C;01" gives channel 0 type 0x0C and channel 1 type 0x01.
                    ctType = Convert.ToUInt16(counterString[ctIdx],16);
                    channelList[ctIdx].SetParameter("CounterTypes", ctType);
                    // CounterMode becomes the position of the lowest set bit among the low 8 bits.
                    // For 0x0C that is bit 2, and for 0x01 it is bit 0. If none of those bits is
                    // set, CounterMode is left unchanged.
                    for (bitPos = 0; bitPos < 8; bitPos++ )
                    {
                        if((ctType & (1 << bitPos)) != 0)
                        {
                            channelList[ctIdx].SetParameter("CounterMode", bitPos);
                            break;
                        }
                    }
                }
            }
            //DANodes
            channelList = malNode.GetChildListOfType("PacketDA", false);
            int daIdx;
            for (daIdx = 0; daIdx < channelList.Count; daIdx++)
            {
                channelList[daIdx].SetParameter("HardwareChannelNumber", daIdx);
                channelList[daIdx].Name = channelList[daIdx].Name + " " + daIdx.ToString();
            }
            //DIONodes
            string dioChanDirMask = Convert.ToString( malNode.GetParameter("DIOChannelDirectionPreset"));
            if (!String.IsNullOrEmpty(dioChanDirMask))
                dioChanDirMask = dioChanDirMask.ToLower();
            int dioIdx;
            // DIO, DIN and DOUT children share one numbering sequence in that order. With 2 DIO
            // and 1 DIN children, the DIN child gets number 2.
            channelList = malNode.GetChildListOfType("PacketDIO", false);
            channelList.AddRange(malNode.GetChildListOfType("PacketDIN", false));
            channelList.AddRange(malNode.GetChildListOfType("PacketDOUT", false));
            for (dioIdx = 0; dioIdx < channelList.Count; dioIdx++)
            {
                channelList[dioIdx].SetParameter("HardwareChannelNumber", dioIdx);
                channelList[dioIdx].Name = channelList[dioIdx].Name + " " + dioIdx.ToString();
            }
            //PWMNodes
            int pwmIdx;
            channelList = malNode.GetChildListOfType("PacketPWM", false);
            for (pwmIdx = 0; pwmIdx < channelList.Count; pwmIdx++)
            {
                channelList[pwmIdx].SetParameter("HardwareChannelNumber", pwmIdx);
                channelList[pwmIdx].Name = channelList[pwmIdx].Name + " " + pwmIdx.ToString();
            }
        }

        #endregion

        #region IMalNodeExtension Members

        public void CleanupBeforeUserDelete()
        {

        }

        #endregion

        #region IMalNodeExtension Members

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

        #endregion

        #region Cint Members

        public int LastDevindexInTree
        {
            get;
            set;
        }

        /// <summary>
        /// Bails out with a message when the system is not initialized or when the selection is not
        /// exactly one node. The dialog is filled from this node's current identity parameters.
        /// </summary>
        public void SetSerialNumberClick(System.Collections.IList valueList)
        {
           
            if (
                    MAI2MALHelper.ExecuteIsInitialized(malNode.MalSystem) == 0)
            {
                MessageBox.Show(MAI2MALHelper.GetResString("NotinitializesMSGBXText"), MAI2MALHelper.GetResString("NotinitializesMSGBXCaption"));
                return;
            }

            if (valueList.Count != 1)
            {
                MessageBox.Show(MAI2MALHelper.GetResString("MultipleDevicesSeletedError"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
                return;
            }
           
            FormSetSerialNumber form = new FormSetSerialNumber();
        
            form.Anonymous = Convert.ToBoolean(malNode.GetParameter("Anonymous"));
            form.DeviceIndex = Convert.ToUInt32(malNode.GetParameter("DeviceIndex"));
            form.SerialNumber = Convert.ToString(malNode.GetParameter("SerialNumber"));
            form.DeviceTypeSerial = (valueList[0] as IMalNode).TypeName;
            form.MalConfiguration = malNode.MalConfiguration;
            if (form.ShowDialog() != DialogResult.OK)
                return;

            // Status index 12 is removed and the three values are written back only when the
            // dialog ends with OK.
            malNode.RemoveStatus(12);
            malNode.SetParameter("Anonymous", form.Anonymous);
            malNode.SetParameter("DeviceIndex", form.DeviceIndex);
            malNode.SetParameter("SerialNumber", form.SerialNumber);
        }

     
        
        /// <summary>
        /// Sends the same command to each selected node and checks the byte the node leaves in the
        /// buffer. The message appears once if any node answered 0.
        /// </summary>
        public void functionResetIEPE(System.Collections.IList valueList)
        {
            bool noIEPEAvail = false;
            foreach (object o in valueList)
            {
                IMalNode n = o as IMalNode;
                byte[] data;
                if (!MAI2MALHelper.IsInititalized(n))
                {
                    // The first uninitialized node ends the loop silently. Nodes handled before it
                    // have already received the command, and no IEPE message is shown.
                    return;
                }
                else
                {

                    data = new byte[1];
                    n.ExecuteCommand(11, 1, data);
                    if (data[0] == 0)
                        noIEPEAvail = true;
                }
            }
            if (noIEPEAvail)
                MessageBox.Show(MAI2MALHelper.GetResString("NoIEPEAvail"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
        }

        /// <summary>
        /// Maps the mode byte to a resource text shown in SlaveInfo. Any mode other than slave or
        /// master clears the text.
        /// </summary>
        public void MasterSlaveChanged(MalParameterData newData)
        {
            byte currentMasterMode = Convert.ToByte(newData.Value);
            switch (currentMasterMode)
            {
                case (byte) MAIMasterSlaveModeDefinitions.mamsModeSlave:
                    malNode.SetParameter("SlaveInfo", MAI2MALHelper.GetResString("SlaveInfoTextSlave"));
                    break;
                case (byte) MAIMasterSlaveModeDefinitions.mamsModeMaster:
                    malNode.SetParameter("SlaveInfo", MAI2MALHelper.GetResString("SlaveInfoTextMaster")); 
                    break;
                default:
                    malNode.SetParameter("SlaveInfo", "");
                    break;
            }
        }

        /// <summary>
        /// Restricts the visible AD channels to the usable range. With ADChannelCount 16, the limit
        /// is 15, or 7 in differential mode because integer division halves it.
        /// </summary>
        public void AD_DifferentialChanged(MalParameterData newData)
        {
            bool isDifferential = Convert.ToBoolean(newData.Value);
            uint maxAllowedChanNr = Convert.ToUInt32(MalNode.GetParameter("ADChannelCount")) - 1;
            if (isDifferential)
                maxAllowedChanNr /= 2;
            foreach(IMalNode n in MalNode.GetChildListOfType("PacketAD",true))
            {
                uint chanNr = Convert.ToUInt32(n.GetParameter("HardwareChannelNumber"));
                if (chanNr > maxAllowedChanNr)
                {
                    // Channels above the limit are deactivated and hidden. Channels within it are
                    // only made visible again, and their Active state stays as it was.
                    n.Active = false;
                    n.Visible = false;
                }
                else
                    n.Visible = true;
            }
            
        }

        /// <summary>
        /// Byte 0 carries the new value and byte 1 selects the target, which is 1 for
        /// ADC1DFResponse and otherwise 0. After the command, byte 0 holds the reply, and 0
        /// triggers the message.
        /// </summary>
        public void DFResponseClick(MalParameterData newData)
        {
            byte[] bytes = new byte[2];
            bytes[0] = Convert.ToByte(newData.Value);
            if (newData.Name == "ADC1DFResponse")
            {
                bytes[1] = 1;
            }
            malNode.ExecuteCommand(12, 2, bytes);
            if (bytes[0] == 0)
                MessageBox.Show(MAI2MALHelper.GetResString("ADC1DFResponse"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
        }

        /// <summary>
        /// Byte 1 selects which filter is meant, 1 to 3 taken from the parameter name, and stays 0
        /// for any other name. Byte 0 is sent as the value and read back as the result.
        /// </summary>
        public void ADCHPFilterClick(MalParameterData newData)
        {
            byte[] bytes = new byte[2];
            bytes[0] = Convert.ToByte(newData.Value);
            if (newData.Name == "AD1HPFilter")
            {
                bytes[1] = 1;
            }
            else if (newData.Name == "AD2HPFilter")
            {
                bytes[1] = 2;
            }
            else if (newData.Name == "AD3HPFilter")
            {
                bytes[1] = 3;
            }
            malNode.ExecuteCommand(15, 2, bytes);
            if (bytes[0] == 0)
                MessageBox.Show(MAI2MALHelper.GetResString("AD1HPFilter"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
        }
        /// <summary>
        /// The single buffer byte holds the value on the way out and the reply on return. A reply
        /// of 0 shows the message.
        /// </summary>
        public void MonauralClick(MalParameterData newData)
        {
            byte[] bytes = new byte[1];
            bytes[0] = Convert.ToByte(newData.Value);
            malNode.ExecuteCommand(13, 2, bytes);
            if (bytes[0] == 0)
                MessageBox.Show(MAI2MALHelper.GetResString("MonauralClick"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
        }
        public void LoopBackClick(MalParameterData newData)
        {
            byte[] bytes = new byte[1];
            bytes[0] = Convert.ToByte(newData.Value);
            malNode.ExecuteCommand(14, 2, bytes);
            if (bytes[0] == 0)
                MessageBox.Show(MAI2MALHelper.GetResString("MonauralClick"), MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
        }

        /// <summary>
        /// Returns false for a null list. Nodes whose HardwareChannelNumber can't be converted to
        /// int are skipped through the empty catch, so they never match.
        /// </summary>
        private bool ChannelListContainsHWCNumber(List<IMalNode> knownChannels, int AIHWCNum)
        {
            if (knownChannels == null)
                return false;
            int currentHWC;
            foreach (IMalNode n in knownChannels)
            {
                try
                {
                    currentHWC = Convert.ToInt32(n.GetParameter("HardwareChannelNumber"));
                    if (currentHWC == AIHWCNum)
                        return true;
                }
                catch
                {

                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// UseSoftwareAD is set when the sample rate per transfer slot is below 90000. For example,
        /// 3 active AD and 1 counter child plus 30 digital children give 4 + 30/24 = 5 slots, and
        /// 400000 / 5 = 80000 sets the flag. SingleValueMeasure is first reset to false and stays
        /// false if any counter child is active.
        /// </summary>
        internal void EstimateSingleValueOrSoftADParameters()
        {
            bool hasActiveCTToCheck = ActiveCTSyncToADCount() > 0;
            int ep6Ctr = GetEP6Count();
            malNode.SetParameter("UseSoftwareAD", (malNode.SampleRate / ep6Ctr < 90000.0));
            malNode.SetParameter("SingleValueMeasure", false);
            if (hasActiveCTToCheck)
                return;
            // Below 150 the rate enables single-value measuring, but any MasterSlaveMode other
            // than 0 turns it back off.
            if (malNode.SampleRate < 150.0)
                malNode.SetParameter("SingleValueMeasure", true);
            if (Convert.ToByte(malNode.GetParameter("MasterSlaveMode")) != 0)
                malNode.SetParameter("SingleValueMeasure", false);
        }

        /// <summary>
        /// Each active AD or counter child takes one slot. Active children whose type name contains
        /// "PacketD" (DA, DIO, DIN, DOUT) count together at one slot per full 24, and the remainder
        /// is dropped by integer division.
        /// </summary>
        private int GetEP6Count()
        {
            int ep6BoxCtr = 0;
            int digitalReads = 0;
            foreach (var child in malNode.ChildMalNodeList)
            {
                if (child.Active)
                {
                    if (child.TypeName == "PacketAD" || child.TypeName == "PacketCT")
                    {
                        ep6BoxCtr++;
                    }
                    if (child.TypeName.Contains("PacketD"))
                    {
                        digitalReads++;
                    }
                }
            }
            return ep6BoxCtr + digitalReads / 24;
        }

        /// <summary>
        /// Counts active counter children only. The caller needs just whether the count is above
        /// zero.
        /// </summary>
        private int ActiveCTSyncToADCount()
        {
            int result = 0;
            foreach (var child in malNode.ChildMalNodeList)
            {
                if (child.Active)
                {
                    if(child.TypeName == "PacketCT")
                        result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Takes each PID module's packets out of it first and then removes the module from this
        /// node.
        /// </summary>
        internal void RemoveAllPIDNodes()
        {
            var pidList = malNode.GetChildListOfType("ModulePIDController", false);
            foreach (var n in pidList)
            {
                foreach (var packet in n.ChildMalNodeList)
                {
                    n.RemoveComponent(packet);
                }
                malNode.RemoveComponent(n);
            }
        }

        /// <summary>
        /// Inserts a PID controller module right after each AD child whose realtime function is the
        /// phase-corrected phase-angle output. The new module's packet names come from that AD
        /// child's hardware channel number.
        /// </summary>
        internal void AddPIDNodes()
        {
            // The AD list is fetched before any module is added, so the new modules are never
            // visited by this loop.
            var channelList = malNode.GetChildListOfType("PacketAD", false);
            foreach (var n in channelList)
            {
                // The position is looked up for each child, so it already reflects modules
                // inserted for earlier channels.
                int currentIndex = malNode.ChildMalNodeList.IndexOf(n);
                byte realtimeFN = Convert.ToByte(n.GetParameter("RealtimeFN"));
                if (realtimeFN == (byte)MAIAnalogInRealTimeFunctions.mairtfnControllerPhaseCorrectedPhaseAngleOut)
                {
                    var newNode = malNode.AddComponent("ModulePIDController");
                    malNode.MoveComponent(newNode, (currentIndex + 1));
                    (newNode.Extension as ModulePIDEx).SetPacketNames(Convert.ToUInt32(n.GetParameter("HardwareChannelNumber")));
                }
            }
        }

        /// <summary>
        /// Asks each DIO child for its direction. The reply 1 makes the packet a non-cyclic output,
        /// and any other reply except 255 makes it a cyclic input.
        /// </summary>
        internal void UpdateDIOChannelDirections()
        {
            var DIOList = malNode.GetChildListOfType("PacketDIO", false);
            byte[] result;
            foreach (var n in DIOList)
            {
                result = new byte[1];
                n.ExecuteCommand((uint)MAIDIConfiguration.diconfDINGetDIOChannelModulesDirections, 1, result);
                // 255 means no answer from the device. A message is shown and the loop stops, so
                // children handled earlier keep their updated direction and later ones are left
                // unchanged.
                if (result[0] == 255)
                {//The Communication with the device is interrupt
                    MessageBox.Show(MAI2MALHelper.GetResString("NotinitializesMSGBXText"), 
                        MAI2MALHelper.GetResString("NotinitializesMSGBXCaption"));
                    return;
                }
                else if (result[0] == 1)
                {
                    (n as IMalPacket).DataDirection = IPETRONIK.Shared.Types.DataDirection.Out;
                    (n as IMalPacket).Cyclic = false;
                }
                else
                {
                    (n as IMalPacket).DataDirection = IPETRONIK.Shared.Types.DataDirection.In;
                    (n as IMalPacket).Cyclic = true;
                }
            }
        }
    }
}
