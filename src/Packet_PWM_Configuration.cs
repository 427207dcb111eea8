/*
 * Extension for a PWM packet node: on user creation it takes the next free "PacketPWM" hardware
 * channel number in the system, stores it and names the node from a resource string plus that
 * number. Validation accepts a requested channel number with an empty string or rejects it with a
 * formatted resource message. Every member reads or writes malNode, so MalNode must be set before
 * any of them runs.
 */
using System;

using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using MAIv2MAL.Configuration;

namespace MAIv2MAL
{
    /// <summary>
    /// configuration part for packet_PWM node
    /// </summary>
    public class Packet_PWM_Configuration : IMalNodeExtension
    {
        #region IMalNodeExtension Members

        public void InitAfterUserCreate()
        {
            // get a new hardware channelnumber
            uint newHWNumber = MAI2MALHelper.GetNextFreeHWChannelNumber(malNode.MalSystem, "PacketPWM", true);
            malNode.SetParameter("HardwareChannelNumber", newHWNumber);
            malNode.Name = MAI2MALHelper.GetResString("PacketPWMName") + newHWNumber.ToString();
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
            // CAUTION !!! DONT REMOVE THIS COMPONENT HERE !!!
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
        #endregion

        private IMalNode malNode;

        public string ValidateExHardwareChannelNumber(MalParameterData newData)
        {
            // do nothing with Voscilloport
            if (Convert.ToUInt32(malNode.MalSystem.GetParameter("DeviceHandle")) >= 0x00004E20)
            {
                // Device handles at or above 0x4E20 are accepted without any channel-count check.
                return string.Empty;
            }

            uint cCount = Convert.ToUInt32(malNode.MalSystem.GetParameter("PWMChannelCount"));

            // A value equal to the count passes: with 4 PWM channels, 4 is accepted and 5
            // rejected.
            if (cCount < Convert.ToUInt32(newData.Value))
            {
                return string.Format(MAI2MALHelper.GetResString("PWMChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
            }

            return string.Empty;
        }
    }
}
