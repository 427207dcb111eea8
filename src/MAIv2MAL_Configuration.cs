/*
 * Extends the MAL system node so that, after hardware detection and after synchronization, each
 * device child gets a device index, an optional CT controller and one packet per hardware channel
 * that its channel-count parameters report. Each new packet is named with the device index.
 * PostDetectHardware and PostSyncHardware run the same per-device sequence: index first, then
 * controller, then AD, CT, DA, DIO and PWM packets. A packet is created only where none with that
 * HardwareChannelNumber exists yet. After sync, devices whose serial the driver no longer lists
 * and packets above a device's channel count are collected, and a dialog lets the user remove
 * them. The init hooks clear and refill status errors through each device's
 * MC4Device_Configuration extension, so the malNode field, set through MalNode, must hold the
 * system node before any hook runs.
 */
using System;
using System.Collections.Generic;

using IPETRONIK.IPEmotion.Acquisition.MalApi;
using MAIv2MAL.Configuration;

namespace MAIv2MAL
{
    /// <summary>Configuration MAL base class.</summary>
    public class MAIv2MAL_Configuration : IMalConfigurationExtensionV2
    {
        /// <summary>Private MAL reference to system MALnode.</summary>
        private IMalNode malNode;

        #region Hardware Detecting

        /// <summary>Actions before detecting all hardware.</summary>
        public void PreDetectHardware()
        {
		}

        /// <summary>Actions after detecting all hardware.</summary>
        public void PostDetectHardware()
        {
            // Only the direct device children of the system node are visited. The device index
            // must be set before any AddExtra call, because every new packet name ends with that
            // index.
            foreach (IMalNode mainnode in malNode.ChildMalNodeList)
            {
                this.SetDevExtForChannelcreate(mainnode);
                // The controller is added before CT packets are counted. AddExtraCTChannels
                // searches descendants, so CT packets that already sit under a controller count as
                // present.
                this.AddCTControllerIfPossible(mainnode);

                this.AddExtraADChannels(mainnode);
                this.AddExtraCTChannels(mainnode);
                this.AddExtraDAChannels(mainnode);
                this.AddExtraDIOChannels(mainnode);
                this.AddExtraPWMChannels(mainnode);

                double defaultRate = 1000;	//per default, the device samplerate is 1kHz.
                // The helper writes defaultRate as an out value. SampleRate is assigned only when
                // the helper returns true; otherwise the device keeps the rate it already has.
                if (MAI2MALHelper.TryGetDefaultSampleRate(out defaultRate, mainnode.TypeName))
                {
                    (mainnode as IMalSystem).SampleRate = defaultRate;
                }

            }
        }


        /// <summary>
        /// Creates a PacketPWM for each index 0 to PWMChannelCount-1 that no PWM packet with that
        /// HardwareChannelNumber already covers. A repeated call therefore only fills gaps. A count
        /// of 0 creates nothing.
        /// </summary>
        private void AddExtraPWMChannels(IMalNode MalDev)
        {
            uint pwmChannelCount = Convert.ToUInt32(MalDev.GetParameter("PWMChannelCount"));
            for (uint hwcIdx = 0; hwcIdx < pwmChannelCount; hwcIdx++)
            {
                if (this.HasChildPacket(MalDev, "PacketPWM", hwcIdx, false))
                    continue;
                IMalNode packetPWM = MalDev.AddComponent("PacketPWM");
                // The name is the resource text, the channel index and the device suffix. For
                // example, channel 3 on device index 2 gives "<PacketPWMName> 3 [Dev002]".
                packetPWM.Name = MAI2MALHelper.GetResString("PacketPWMName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
            }
        }

        /// <summary>
        /// DIOChannelDirectionPreset holds one character per TTL channel: 'i' creates PacketDIN,
        /// 'o' creates PacketDOUT, and any other character creates PacketDIO. For example, "iox"
        /// with a count of 3 gives DIN 0, DOUT 1 and DIO 2. The string needs at least
        /// TTLChannelCount characters, or the indexer throws IndexOutOfRangeException.
        /// </summary>
        private void AddExtraDIOChannels(IMalNode MalDev)
        {
            uint ttlChannelCount = Convert.ToUInt32(MalDev.GetParameter("TTLChannelCount"));
            string DIODirections = Convert.ToString(MalDev.GetParameter("DIOChannelDirectionPreset"));

            for (uint hwcIdx = 0; hwcIdx < ttlChannelCount; hwcIdx++)
            {
                // An existing packet of any of the three DIO types blocks creation for that index.
                // This way a channel whose preset direction changed is not given a second packet.
                if (this.HasChildPacket(MalDev, "PacketDIO", hwcIdx, false) || this.HasChildPacket(MalDev, "PacketDIN", hwcIdx, false) || this.HasChildPacket(MalDev, "PacketDOUT", hwcIdx, false))
                    continue;
                IMalNode packet;
                if (DIODirections[(int)hwcIdx] == 'i')
                {
                    packet = MalDev.AddComponent("PacketDIN");
                    packet.Name = MAI2MALHelper.GetResString("PacketDINName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
                }
                else if (DIODirections[(int)hwcIdx] == 'o')
                {
                    packet = MalDev.AddComponent("PacketDOUT");
                    packet.Name = MAI2MALHelper.GetResString("PacketDOUTName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
                }
                else
                {
                    //should be MI bid only.
                    packet = MalDev.AddComponent("PacketDIO");
                    packet.Name = MAI2MALHelper.GetResString("PacketDIOName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
                }
            }
        }

        /// <summary>
        /// Same fill-the-gaps pattern for PacketDA, driven by DAChannelCount. Only direct children
        /// of the device are checked.
        /// </summary>
        private void AddExtraDAChannels(IMalNode MalDev)
        {
            uint daChannelCount = Convert.ToUInt32(MalDev.GetParameter("DAChannelCount"));
            for (uint hwcIdx = 0; hwcIdx < daChannelCount; hwcIdx++)
            {
                if (this.HasChildPacket(MalDev, "PacketDA", hwcIdx, false))
                    continue;
                IMalNode packetDA = MalDev.AddComponent("PacketDA");
                packetDA.Name = MAI2MALHelper.GetResString("PacketDAName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
            }

        }

        /// <summary>
        /// Same pattern for PacketCT, but the existence check includes descendants, so CT packets
        /// held by a CTChannelController also block creation.
        /// </summary>
        private void AddExtraCTChannels(IMalNode MalDev)
        {
            uint ctChannelCount = Convert.ToUInt32(MalDev.GetParameter("CTChannelCount"));
            for (uint hwcIdx = 0; hwcIdx < ctChannelCount; hwcIdx++)
            {
                if (this.HasChildPacket(MalDev, "PacketCT", hwcIdx, true)) //get also the ones added within the controller
                    continue;
                IMalNode packetCT = MalDev.AddComponent("PacketCT");
                packetCT.Name = MAI2MALHelper.GetResString("PacketCTName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
            }
        }

        /// <summary>
        /// Same pattern for PacketAD, driven by ADChannelCount, checking direct children only.
        /// </summary>
        private void AddExtraADChannels(IMalNode MalDev)
        {
            uint adChannelCount = Convert.ToUInt32(MalDev.GetParameter("ADChannelCount"));
            for (uint hwcIdx = 0; hwcIdx < adChannelCount; hwcIdx++)
            {
                if (this.HasChildPacket(MalDev, "PacketAD", hwcIdx, false))
                    continue;
                IMalNode packetAD = MalDev.AddComponent("PacketAD");
                packetAD.Name = MAI2MALHelper.GetResString("PacketADName") + " " + hwcIdx.ToString() + this.GetDevExtForChannelcreate(MalDev);
            }
        }

        /// <summary>
        /// The 000 format pads the device index to three digits, so 7 gives " [Dev007]" and 12
        /// gives " [Dev012]". The leading space lets callers append the suffix directly after the
        /// channel number.
        /// </summary>
        private string GetDevExtForChannelcreate(IMalNode MalDev)
        {
            return string.Format(" [Dev{0:000}]", (MalDev.Extension as MC4Device_Configuration).LastDevindexInTree);
        }

        /// <summary>
        /// The index is assigned once: a positive LastDevindexInTree is kept, so it stays stable
        /// across later detect and sync calls. Otherwise the candidate is the device's 1-based
        /// position in the configuration's device list. If another device already holds that
        /// candidate, the lowest free index is used instead. For example, the third device sees
        /// others holding {1, 3}; candidate 3 is taken, so it gets 2.
        /// </summary>
        private void SetDevExtForChannelcreate(IMalNode MalDev)
        {
            if ((MalDev.Extension as MC4Device_Configuration).LastDevindexInTree > 0)
                return;

            int newDevIdx = MalDev.MalConfiguration.ChildMalNodeList.IndexOf(MalDev) + 1;
            List<int> usedInices = this.GetUsedDevIndices(MalDev.MalConfiguration, MalDev);

            if (usedInices.Contains(newDevIdx))
            {
                (MalDev.Extension as MC4Device_Configuration).LastDevindexInTree = this.GetNextFreeDevIndex(usedInices);

            }
            else
            {
                (MalDev.Extension as MC4Device_Configuration).LastDevindexInTree = newDevIdx;
            }
        }

        /// <summary>
        /// Linear search from 1 up to 998. For example, {1, 2, 4} gives 3. It returns -1 only when
        /// every index in that range is taken.
        /// </summary>
        private int GetNextFreeDevIndex(List<int> usedInices)
        {
            for (int i = 1; i < 999; i++)
			{
                if (!usedInices.Contains(i))
                    return i;
			}
            return -1;
        }

        /// <summary>
        /// Collects the distinct indices of all devices except the one being assigned. Negative
        /// values are skipped. A 0 can be collected, but it never blocks anything, because
        /// candidates and free indices start at 1.
        /// </summary>
        private List<int> GetUsedDevIndices(IMalConfiguration Configuration, IMalNode devleaveOut)
        {
            List<int> usedInices = new List<int>();
            foreach (IMalNode mdev in Configuration.ChildMalNodeList)
            {
                if (mdev == devleaveOut)
                    continue;
                int idx = (mdev.Extension as MC4Device_Configuration).LastDevindexInTree;
                if (idx < 0)
                    continue;
                if(!usedInices.Contains(idx))
                    usedInices.Add(idx);
            }
            return usedInices;
        }

        /// <summary>Check if a node has a child packet at specific channel index.</summary>
        /// <param name="AIMalDev">A MAL device node (MDX, etc.).</param>
        /// <param name="AIPacketypeName">A valid packet MAL node type name (CTPacket, DAPacket, etc.).</param>
        /// <param name="AIHWCNumber">The hardware channel index of the packet that is searched for.</param>
        /// <param name="AIWithDescendant">Also search the descendants</param>
        /// <returns>TRUE if a packet with specific hardware channel index was found, otherwise FALSE.</returns>
        private bool HasChildPacket(IMalNode AIMalDev, string AIPacketypeName, uint AIHWCNumber, bool AIWithDescendant)
        {
            // A null list means no packets of that type, so the result is false. Otherwise the
            // first child whose HardwareChannelNumber equals the requested index gives true.
            List<IMalNode> children = AIMalDev.GetChildListOfType(AIPacketypeName, AIWithDescendant);
            if (children == null)
                return false;
            for (int hwcIdx = 0; hwcIdx < children.Count; hwcIdx++)
            {
                uint nodeHWCIndex = Convert.ToUInt32(children[hwcIdx].GetParameter("HardwareChannelNumber"));
                if (nodeHWCIndex == AIHWCNumber)
                    return true;
            }
            return false;
        }

        /// <summary>Check if a node has a child packet above the max channel index.</summary>
        /// <param name="AIMalDev">A MAL device node (MDX, etc.).</param>
        /// <param name="AIPacketypeName">A valid packet MAL node type name (CTPacket, DAPacket, etc.).</param>
        /// <param name="AIMaxHWCNumber">The max allowed hardware channel index of the packet that is searched for.</param>
        /// <param name="AIWithDescendant">Also search the descendants</param>
        /// <returns>TRUE if a packet with a higher hardware channel index was found, otherwise FALSE.</returns>
        private bool HasNonexistingChildPacket(IMalNode AIMalDev, string AIPacketypeName, uint AIMaxHWCNumber, bool AIWithDescendant)
        {
            // Returns true as soon as one packet lies above the maximum. For example, with
            // ADChannelCount 8 the maximum is 7, so a packet on channel 8 is surplus.
            List<IMalNode> children = AIMalDev.GetChildListOfType(AIPacketypeName, AIWithDescendant);
            if (children == null)
                return false;
            for (int hwcIdx = 0; hwcIdx < children.Count; hwcIdx++)
            {
                uint nodeHWCIndex = Convert.ToUInt32(children[hwcIdx].GetParameter("HardwareChannelNumber"));
                // Callers pass count - 1 as the maximum; for a count of 0 this unsigned
                // subtraction wraps to uint.MaxValue, and then every packet is surplus.
                if (nodeHWCIndex > AIMaxHWCNumber || AIMaxHWCNumber == uint.MaxValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses exactly the same test as HasNonexistingChildPacket, so the packets counted as
        /// surplus before the dialog are the ones removed here.
        /// </summary>
        private void RemoveNonexistingChildPackets(IMalNode AIMalDev, string AIPacketypeName, uint AIMaxHWCNumber, bool AIWithDescendant)
        {
            List<IMalNode> children = AIMalDev.GetChildListOfType(AIPacketypeName, AIWithDescendant);
            if (children == null)
                return;
            for (int hwcIdx = 0; hwcIdx < children.Count; hwcIdx++)
            {
                uint nodeHWCIndex = Convert.ToUInt32(children[hwcIdx].GetParameter("HardwareChannelNumber"));
                if (nodeHWCIndex > AIMaxHWCNumber || AIMaxHWCNumber == uint.MaxValue) // count 0, as above
                    AIMalDev.RemoveComponent(children[hwcIdx]);
            }
        }

        #endregion

        #region Acquisition Init

        /// <summary>Occurs at the beginning of the device initialization (while still online).</summary>
        public void PreInitHardware()
        {
            // Status errors are cleared before initialization. PostInitHardware and the uniqueness
            // checks then show only the errors of this run.
            MC4Device_Configuration devext;
            foreach (IMalNode mdev in this.malNode.ChildMalNodeList)
            {
                devext = mdev.Extension as MC4Device_Configuration;
                devext.ClearStatusErrors();
                devext.EstimateSingleValueOrSoftADParameters();// currently only relevant for DT! estimated soft minimum, because historical default of 16 can be too much for the DT's CPU!
            }
        }

        /// <summary>Occurs after the device initialization was done (while still online).</summary>
        public void PostInitHardware()
        {
            // detect channels with failed initialization and add item to device status
            foreach (IMalNode mdev in this.malNode.ChildMalNodeList)
            {
                // Only devices that report InitSuccess as false get an entry. Their native
                // InitError text is translated before being added as a status error.
                if (Convert.ToBoolean(mdev.GetParameter("InitSuccess")) == false)
                {
                    string nativeErrorText = Convert.ToString(mdev.GetParameter("InitError"));
                    string ManagedErrorText = MAI2MALHelper.NativeErrorTextToManagedErrorText(nativeErrorText);
                    (mdev.Extension as MC4Device_Configuration).AddStatusError(ManagedErrorText);
                }
            }
        }

        /// <summary>
        /// Each counter is read in its own try block, so a failed read leaves that count at 0
        /// without stopping the other. Each bus adds at most one information entry, however many of
        /// its devices stalled.
        /// </summary>
        private void ReportDeviceStalls()
        {
            int nPCI = 0;
            int nUSB = 0;
            try
            {
                nPCI = Convert.ToInt32(this.malNode.GetParameter("nStalledPCICount"));
            }
            catch
            {
            }
            try
            {
                nUSB = Convert.ToInt32(this.malNode.GetParameter("nStalledUSBCount"));
            }
            catch
            {
            }
            if (nPCI > 0)
            {
                this.malNode.AddStatusInformation(MAI2MALHelper.GetResString("PCI_Devices_Stalled"));
            }
            if (nUSB > 0)
            {
                this.malNode.AddStatusInformation(MAI2MALHelper.GetResString("USB_Devices_Stalled"));
            }
        }

        #endregion

        #region Hardware Resetting

        /// <summary>Actions before resetting all hardware (no acquisition!).</summary>
        public void PreResetHardware()
        {
        }

        /// <summary>Actions after resetting all hardware (no acquisition!).</summary>
        public void PostResetHardware()
        {
        }

        #endregion

        #region Hardware Synchroniz.

        /// <summary>Actions before synchronizing all hardware.</summary>
        public void PreSyncHardware()
        {
        }


        /// <summary>Actions after synchronizing all hardware.</summary>
        public void PostSyncHardware()
        {

            // ExecuteCommand fills the 256-byte buffer. The first four bytes are then read as an
            // unsigned integer in machine byte order.
            byte[] cmdBuf = new byte[256];
            malNode.ExecuteCommand(0, 4, cmdBuf);
            UInt32 isPersistent = BitConverter.ToUInt32(cmdBuf, 0);


            // These are the serials the driver currently lists. They are later compared to
            // configured serials by exact string equality.
            List<string> installedCards = new List<string>(MAI2MALHelper.GetInstalledCards(malNode, ";")); // get all currently installed devices
            List<string> extractedSerials = new List<string>();

            bool needsremoveDevs = false;


            // Runs the same per-device sequence as PostDetectHardware, and also collects serials
            // and checks for surplus packets. The |= makes every device run all steps, and the
            // flag stays true once any device has surplus.
            foreach (IMalNode mdev in this.MalNode.ChildMalNodeList)
            {
                this.SetDevExtForChannelcreate(mdev);
                extractedSerials.Add(Convert.ToString(mdev.GetParameter("SerialNumber"))); // also add all device SNs loaded from configuration
                this.AddCTControllerIfPossible(mdev);

                this.AddExtraADChannels(mdev);
                this.AddExtraCTChannels(mdev);
                this.AddExtraDAChannels(mdev);
                this.AddExtraDIOChannels(mdev);
                this.AddExtraPWMChannels(mdev);

                needsremoveDevs |= this.HasNonexistingChildPackets(mdev);
            }

            // check if malnodes contain serials that aren't listed by the driver
            bool needsshowdialog = false;
            // A single configured serial that is missing from the installed list is enough to set
            // the flag.
            foreach (string serial in extractedSerials)
            {
                if (!installedCards.Contains(serial)) // in MAL config, so but not installed...
                    needsshowdialog = true;
            }


            // The dialog appears only when at least one problem was found. RemoveChannels is
            // preset from the surplus-packet check and RemoveDevs from the missing-serial check.
            // Both flags are read back after the dialog closes, so the form's final state decides
            // what is removed.
            if (needsshowdialog || needsremoveDevs)
            {
            	MAIv2MAL.Configuration.FormPostSyncHardware f = new MAIv2MAL.Configuration.FormPostSyncHardware();
            	f.RemoveChannels = needsremoveDevs;
            	f.RemoveDevs = needsshowdialog;

             	// Any result other than OK disposes the form and leaves the configuration
             	// unchanged.
             	if (f.ShowDialog() != System.Windows.Forms.DialogResult.OK)
             	{
             		f.Dispose();
             		return;
             	}
             	if (f.RemoveDevs)
             	{
             		// Missing devices are collected first and removed in a second loop, so
             		// ChildMalNodeList is not changed while it is being indexed.
             		List<IMalNode> nodelist = new List<IMalNode>();
             		for (int i = 0; i < this.MalNode.ChildMalNodeList.Count; i++)
             		{
             			string serial = Convert.ToString(this.MalNode.ChildMalNodeList[i].GetParameter("SerialNumber"));
             			if (!installedCards.Contains(serial)) // in MAL config, so but not installed...
             				nodelist.Add(this.MalNode.ChildMalNodeList[i]);
             		}
             		foreach (IMalNode mdev in nodelist)
             		{
             			this.malNode.RemoveComponent(mdev);
             		}
             		nodelist.Clear();
             	}

             	// Device removal runs before channel trimming, so trimming visits only the devices
             	// that remain.
             	if (f.RemoveChannels)
             	{
             		foreach (IMalNode mdev in this.MalNode.ChildMalNodeList)
             		{
             			this.RemoveNonexistingChildPackets(mdev);
             		}
             	}
             	f.Dispose();
            }
        }

        /// <summary>
        /// The helper result selects the case. 0 means the type has no CT at all. -1 means only
        /// MAIDeviceType 1 or 2 gets a controller. Any other value adds one directly. An existing
        /// controller anywhere below the device stops the method, so repeated detect and sync calls
        /// do not add a second controller.
        /// </summary>
        private void AddCTControllerIfPossible(IMalNode MalDev)
        {
            int hasextraControllerPossibility = MAI2MALHelper.HasExtraCTController(MalDev.TypeName);
            if (hasextraControllerPossibility == 0)
                return; // type has no CT at all.

            if (hasextraControllerPossibility == -1)
            {
                // special check only for the MC4. Only the LV version supports CT controllers out of the box.
                uint hwtype = Convert.ToUInt32(MalDev.GetParameter("MAIDeviceType"));
                if (hwtype != 1 && hwtype != 2)
                {
                    return;	//SC or SL..
                }
            }

            List<IMalNode> children = MalDev.GetChildListOfType("CTChannelController", true);
            if (children.Count > 0)
                return;

            // MCEfficient, MCButton, MCP and (MCLightVersion && subtypeID == 1 or 2)
            MalDev.AddComponent("CTChannelController");
        }


        /// <summary>
        /// Stops at the first packet type that has a surplus channel. PacketDIO, PacketDIN and
        /// PacketDOUT share TTLChannelCount.
        /// </summary>
        private bool HasNonexistingChildPackets(IMalNode MalDev)
        {
            // The counts are re-read from the device each time. A count of N allows channel
            // numbers 0 to N-1.
            uint adChannelCount = Convert.ToUInt32(MalDev.GetParameter("ADChannelCount"));
            uint ctChannelCount = Convert.ToUInt32(MalDev.GetParameter("CTChannelCount"));
            uint daChannelCount = Convert.ToUInt32(MalDev.GetParameter("DAChannelCount"));
            uint ttlChannelCount = Convert.ToUInt32(MalDev.GetParameter("TTLChannelCount"));
            uint pwmChannelCount = Convert.ToUInt32(MalDev.GetParameter("PWMChannelCount"));

            if (this.HasNonexistingChildPacket(MalDev, "PacketAD", adChannelCount - 1, false))
                return true;

            if (this.HasNonexistingChildPacket(MalDev, "PacketCT", ctChannelCount - 1, true)) //get also the ones added within the controller
                return true;

            if (this.HasNonexistingChildPacket(MalDev, "PacketDA", daChannelCount - 1, false))
                return true;

            if (this.HasNonexistingChildPacket(MalDev, "PacketDIO", ttlChannelCount - 1, false) || this.HasNonexistingChildPacket(MalDev, "PacketDIN", ttlChannelCount - 1, false) || this.HasNonexistingChildPacket(MalDev, "PacketDOUT", ttlChannelCount - 1, false))
                return true;

            if (this.HasNonexistingChildPacket(MalDev, "PacketPWM", pwmChannelCount - 1, false))
                return true;

            return false;
        }

        /// <summary>
        /// Unlike the check, this runs all seven removals without stopping early. The three DIO
        /// packet types share the TTL maximum, and CT removal includes packets under the
        /// controller.
        /// </summary>
        private void RemoveNonexistingChildPackets(IMalNode MalDev)
        {
            uint adChannelCount = Convert.ToUInt32(MalDev.GetParameter("ADChannelCount"));
            uint ctChannelCount = Convert.ToUInt32(MalDev.GetParameter("CTChannelCount"));
            uint daChannelCount = Convert.ToUInt32(MalDev.GetParameter("DAChannelCount"));
            uint ttlChannelCount = Convert.ToUInt32(MalDev.GetParameter("TTLChannelCount"));
            uint pwmChannelCount = Convert.ToUInt32(MalDev.GetParameter("PWMChannelCount"));

            this.RemoveNonexistingChildPackets(MalDev, "PacketAD", adChannelCount - 1, false);
            this.RemoveNonexistingChildPackets(MalDev, "PacketCT", ctChannelCount - 1, true); //get also the ones added within the controller
            this.RemoveNonexistingChildPackets(MalDev, "PacketDA", daChannelCount - 1, false);
            this.RemoveNonexistingChildPackets(MalDev, "PacketDIO", ttlChannelCount - 1, false);
            this.RemoveNonexistingChildPackets(MalDev, "PacketDIN", ttlChannelCount - 1, false);
            this.RemoveNonexistingChildPackets(MalDev, "PacketDOUT", ttlChannelCount - 1, false);
            this.RemoveNonexistingChildPackets(MalDev, "PacketPWM", pwmChannelCount - 1, false);
        }

        #endregion

        #region Acquisition Start

        /// <summary>Actions before starting an acquisition (polling mode or queueing).</summary>
        public void PreStartAcquisition()
        {
        }

        /// <summary>
        /// Like the other acquisition and exit hooks, this has an empty body; the interface
        /// requires it.
        /// </summary>
        public void PostStartAcquisition()
        {
        }

        #endregion

        #region Acquisition Stop

        public void PreStopAcquisition()
        {
        }

        public void PostStopAcquisition()
        {
        }

        #endregion

        #region Configuration closing

        public void PreExitConfiguration()
        {
        }

        public void PostExitConfiguration()
        {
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

        /// <summary>
        /// The host sets the system node here. Every hook reads its devices from this node's
        /// ChildMalNodeList, so the property must be set before any hook is called.
        /// </summary>
        public IMalNode MalNode
        {
            get
            {
                return this.malNode;
            }
            set
            {
                this.malNode = value;
                if (InitHW)
                {
                }
            }
        }

        private static bool InitHW = true;
#endregion

        /// <summary>
        /// Waits one second, then starts InitHardware.exe from the assembly's folder and returns
        /// without waiting for it to exit. UseShellExecute must be false for RedirectStandardOutput
        /// to be allowed. Any exception from building the path or starting the process is shown in
        /// a message box and not rethrown.
        /// </summary>
        private void ExecuteInitHardware()
        {
            
            try
            {
                System.Threading.Thread.Sleep(1000);
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\InitHardware.exe";
                System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo(path);
                processInfo.RedirectStandardOutput = true;
                processInfo.UseShellExecute = false;
                processInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\"; //must specify because otherwise the Directory will be: "Windows\System32\"
                processInfo.CreateNoWindow = true; //otherwise a cmd window appears

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo = processInfo;
                proc.Start();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        #region Private functions

        /// <summary>
        /// Check if all I/O settings are made for the specified device. If a needed setting is
        /// missing, this function will either try to set a default (if possible) or else return FALSE.
        /// </summary>
        /// <param name="AIMalDev">A MC4_Device Node.</param>
        /// <param name="AOisSingleValueMeasure">Output for deciding the caller if a single shot or live measurement is needed.</param>
        /// <param name="AONeedsStartMeasure">Output if this device restarts acqui itsself (and therefore would start twice).</param>
        /// <returns>TRUE if all needed settings are made. Otherwise FALSE.</returns>
        private bool ConfigureDevice_IOs(IMalNode AIMalDev, out bool AOisSingleValueMeasure, out bool AONeedsStartMeasure)
        {
            // Both out parameters are assigned on entry, as C# requires before any return.
            AOisSingleValueMeasure = true;
            AONeedsStartMeasure = true;
            bool retVal = false;
            List<IMalNode> ctControllerList = AIMalDev.GetChildListOfType("CTChannelController", false);


            // The value is SampleRate divided by 100, times the active channel count. For example,
            // 1000 Hz with 2 channels gives 20, so a live measurement is used; 500 Hz with 3
            // channels gives 15, so a single-value measurement is used.
            double AlienDatastreamBitrate = ((AIMalDev.SampleRate / 100.0) * GetADChannelllistSize(AIMalDev));
            AOisSingleValueMeasure = (AlienDatastreamBitrate < 16.0);    //optimization for common values!


            if (this.HasOnlineFunctionsDefined(AIMalDev))
            {
                AOisSingleValueMeasure = false; //monitoring might need a live measurement. We must force restart, because we do not know if option really was activated and device was restarted
            }
            (AIMalDev.Extension as MC4Device_Configuration).ClearStatusErrors();

            bool isValid = true;

            // All four checks always run, so every duplicate of every type is reported in the
            // device status in one pass.
            ADChannelsAreUnique(AIMalDev, ref isValid);
            DAChannelsAreUnique(AIMalDev, ref isValid);
            DIOChannelsAreUnique(AIMalDev, ref isValid);
            CTChannelsAreUnique(AIMalDev, ref isValid);


            // A start is needed whenever the decision above chose a live measurement.
            AONeedsStartMeasure = !AOisSingleValueMeasure;
            AONeedsStartMeasure |= retVal;
            return true;
        }

        /// <summary>
        /// Only active direct AD packets are considered. The first one with a nonzero RealtimeFN
        /// gives true.
        /// </summary>
        private bool HasOnlineFunctionsDefined(IMalNode AIMalDev)
        {
            List<IMalNode> packetADList = AIMalDev.GetChildListOfType("PacketAD", false);
            foreach (IMalNode fpgaChannel in packetADList)
            {
                if (!fpgaChannel.Active)
                    continue;

                uint onlFnId = Convert.ToUInt32(fpgaChannel.GetParameter("RealtimeFN"));
                if (onlFnId != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts active direct AD and CT packets, plus at most one for all DIO packets, because
        /// the loop breaks after the first active one. For example, 4 AD, 2 CT and 3 DIO packets,
        /// all active, give 7.
        /// </summary>
        private int GetADChannelllistSize(IMalNode AIMalDev)
        {
            int channelCount = 0;

            List<IMalNode> packetADList = AIMalDev.GetChildListOfType("PacketAD", false);
            foreach (IMalNode fpgaChannel in packetADList)
            {
                if (!fpgaChannel.Active)
                    continue;
                channelCount++;
            }
            List<IMalNode> packetCTList = AIMalDev.GetChildListOfType("PacketCT", false);
            foreach (IMalNode fpgaChannel in packetCTList)
            {
                if (!fpgaChannel.Active)
                    continue;
                channelCount++;
            }
            List<IMalNode> packetDIOList = AIMalDev.GetChildListOfType("PacketDIO", false);
            foreach (IMalNode fpgaChannel in packetDIOList)
            {
                if (!fpgaChannel.Active)
                    continue;
                channelCount++;
                break;	//because of the opposite order!
            }
            return channelCount;
        }

        /// <summary>
        /// Returns the first direct AD packet whose HardwareChannelNumber matches, active or not,
        /// or null when none matches.
        /// </summary>
        private static IMalNode GetADNodeForChannel(IMalNode AIMalDev, uint AIADChannelNr)
        {
            List<IMalNode> packetADList = AIMalDev.GetChildListOfType("PacketAD", false);
            foreach (IMalNode fpgaChannel in packetADList)
            {
                uint channelNr = Convert.ToUInt32(fpgaChannel.GetParameter("HardwareChannelNumber"));
                if (channelNr != AIADChannelNr)
                    continue;
                return fpgaChannel;
            }
            return null;
        }


        /// <summary>
        /// Walks each child extension of the system node and then that device's own child
        /// extensions. Only MC4Device_Configuration and Module_CTScanlist_Configuration are
        /// cleared; the latter removes its status IDs from 0 to its counter and resets the counter
        /// to 0.
        /// </summary>
        private void ClearStatuses()
        {
            foreach (IMalNodeExtension devext in this.MalNode.ChildExtensionList)
            {
                if (devext is MC4Device_Configuration)
                    (devext as MC4Device_Configuration).ClearStatusErrors();
                foreach (IMalNodeExtension extension in devext.MalNode.ChildExtensionList)
                {
                    if (extension is Module_CTScanlist_Configuration)
                        (extension as Module_CTScanlist_Configuration).ClearStatusErrors();
                }
            }
        }


        /// <summary>
        /// Inactive packets are ignored. The first active packet on a channel is recorded, and each
        /// later one adds an error. So three active DA packets on channel 2 give two errors.
        /// ARIsValid is only ever set to false, so a false value from an earlier check is kept.
        /// </summary>
        private static void DAChannelsAreUnique(IMalNode AIMalDev, ref bool ARIsValid)
        {
            List<UInt32> channelList = new List<uint>();
            List<IMalNode> packetDA = AIMalDev.GetChildListOfType("PacketDA", false);
            foreach (IMalNode node in packetDA)
            {
                if (!node.Active)
                    continue;
                UInt32 hwno = Convert.ToUInt32(node.GetParameter("HardwareChannelNumber"));
                if (channelList.Contains(hwno))
                {
                    string errorText = string.Format(MAI2MALHelper.GetResString("DAChannelDoppelt"), hwno);
                    (AIMalDev.Extension as MC4Device_Configuration).AddStatusError(errorText);
                    ARIsValid = false;
                }
                else
                {
                    channelList.Add(hwno);
                }
            }
        }

        /// <summary>
        /// Same rule as the DA check, applied to direct PacketAD children.
        /// </summary>
        private static void ADChannelsAreUnique(IMalNode AIMalDev, ref bool ARIsValid)
        {
            List<UInt32> channelList = new List<uint>();
            List<IMalNode> packetAD = AIMalDev.GetChildListOfType("PacketAD", false);
            foreach (IMalNode node in packetAD)
            {
                if (!node.Active)
                    continue;
                UInt32 hwno = Convert.ToUInt32(node.GetParameter("HardwareChannelNumber"));
                if (channelList.Contains(hwno))
                {
                    string errorText = string.Format(MAI2MALHelper.GetResString("ADChannelDoppelt"), hwno);
                    (AIMalDev.Extension as MC4Device_Configuration).AddStatusError(errorText);
                    ARIsValid = false;
                }
                else
                {
                    channelList.Add(hwno);
                }
            }
        }

        /// <summary>
        /// Same rule, but descendants are included, so CT packets held by a controller are checked
        /// against those placed directly on the device.
        /// </summary>
        private static void CTChannelsAreUnique(IMalNode AIMalDev, ref bool ARIsValid)
        {
            List<UInt32> channelList = new List<uint>();
            List<IMalNode> packetCT = AIMalDev.GetChildListOfType("PacketCT", true);
            foreach (IMalNode node in packetCT)
            {
                if (!node.Active)
                    continue;
                UInt32 hwno = Convert.ToUInt32(node.GetParameter("HardwareChannelNumber"));

                if (channelList.Contains(hwno))
                {
                    string errorText = string.Format(MAI2MALHelper.GetResString("CTChannelDoppelt"), hwno);
                    (AIMalDev.Extension as MC4Device_Configuration).AddStatusError(errorText);
                    ARIsValid = false;
                }
                else
                {
                    channelList.Add(hwno);
                }
            }
        }

        /// <summary>
        /// Same rule for PacketDIO, including descendants. PacketDIN and PacketDOUT are not part of
        /// this check.
        /// </summary>
        private static void DIOChannelsAreUnique(IMalNode AIMalDev, ref bool ARIsValid)
        {
            List<UInt32> channelList = new List<uint>();
            List<IMalNode> packetDIO = AIMalDev.GetChildListOfType("PacketDIO", true);
            foreach (IMalNode node in packetDIO)
            {
                if (!node.Active)
                    continue;
                UInt32 hwno = Convert.ToUInt32(node.GetParameter("HardwareChannelNumber"));

                if (channelList.Contains(hwno))
                {
                    string errorText = string.Format(MAI2MALHelper.GetResString("DIOChannelDoppelt"), hwno);
                    (AIMalDev.Extension as MC4Device_Configuration).AddStatusError(errorText);
                    ARIsValid = false;
                }
                else
                {
                    channelList.Add(hwno);
                }
            }
        }


        /// <summary>
        /// Calculate resulting channellist from two lists.
        /// </summary>
        /// <param name="AIFirstList">Calculation start list.</param>
        /// <param name="AISecondList">List of entries to leave out.</param>
        /// <returns>A list containing only entries from the first list, but not the second.</returns>
        private List<string> GetEntriesThatFirstListContainsButNotTheSecond(List<string> AIFirstList, List<string> AISecondList)
        {
            // Keeps the order and any duplicates of the first list. For example, ["A", "B", "A",
            // "C"] minus ["A"] gives ["B", "C"].
            List<string> retList = new List<string>();
            foreach (string s in AIFirstList)
            {
                if (AISecondList.Contains(s))
                    continue;
                retList.Add(s);
            }
            return retList;
        }

        #endregion
    }
}
