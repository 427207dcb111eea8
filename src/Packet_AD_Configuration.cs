using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using MAIv2MAL.Configuration;

namespace MAIv2MAL
{
    /// <summary>
    /// configuration part for Packet AD node
    /// </summary>
    public class Packet_AD_Configuration : IMalNodeExtension
    {
        /// <summary>
        /// set the excitation current on all selected IMalNodes
        /// </summary>
        /// <param name="valueList"></param>
        public void ApplyIEPESettings(IList valueList)
        {
            // Both flags collect results over the whole selection so each message box is shown at
            // most once, not once per node.
            bool notInitializesMessage = false;
            bool NoIEPEAvailMessage = false;

            foreach (IMalNode node in valueList)
            {
                // build IEPE Command
                byte[] Value = new byte[4];
                // Byte 0 carries the IEPE mode and is also where the device writes its feedback
                // after the command returns.
                Value[0] = (byte)Convert.ToSByte(node.GetParameter("IEPEMode"));
                if (Convert.ToBoolean(node.GetParameter("IEPEGain")))
                {
                    // Byte 1 is left at zero unless IEPEGain is true; bytes 2 and 3 always stay
                    // zero.
                    Value[1] = 1;
                }

                // send the command
                node.ExecuteCommand((uint)SmartMAI.MeasurementDevice.Command.CmdIEPECurrent, (ushort)SmartMAI.MeasurementDevice.DataSize.SizeIEPECurrent, Value);

                // check the function feedback
                if (Value[0] == 0xFF)
                {
                    // A feedback of 0xFF in byte 0 is reported as no IEPE being available on that
                    // node.
                    NoIEPEAvailMessage = true;                  
                }
                else
                {
                    // Any other nonzero feedback is reported as the measurement not being
                    // initialised; only 0x00 counts as success.
                    if (Value[0] != 0x00)   // MeasurementStartEx has not been called before, so return this information   
                    {
                        notInitializesMessage = true;
                    }
                }
            }

            // The availability message is shown before the initialisation message when both apply.
            if (NoIEPEAvailMessage)
            {
                MessageBox.Show(MAI2MALHelper.GetResString("NoIEPEAvail"),
                MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));        
            }

            if (notInitializesMessage)
            {
                MessageBox.Show(MAI2MALHelper.GetResString("NotinitializesMSGBXText"),
                MAI2MALHelper.GetResString("NotinitializesMSGBXCaption"));
            }
        }

        #region IMalNodeExtension Members

        /// <summary>
        /// The hardware channel number is taken from the next free PacketAD number in the same
        /// system, so two AD packets never start with the same number.
        /// </summary>
        public void InitAfterUserCreate()
        {
            // get a new hardware channelnumber
            uint newHWNumber = MAI2MALHelper.GetNextFreeHWChannelNumber(malNode.MalSystem, "PacketAD", true);
            malNode.SetParameter("HardwareChannelNumber", newHWNumber);
        }

        public void InitAfterLoad()
        {
        }

        /// <summary>
        /// Intentionally empty; the node must not be removed from inside its own delete callback.
        /// </summary>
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
        private IMalNode malNode;

        #endregion

        #region application specific parameter validation

        /// <summary>
        /// validation functions
        /// </summary>
        /// <param name="newData"></param>
        /// <returns></returns>
        public string ValidateExHardwareChannelNumber(MalParameterData newData)
        {
            // do nothing with Voscilloport
            if (Convert.ToUInt32(malNode.MalSystem.GetParameter("DeviceHandle")) >= 0x00004E20)
            {
                // Device handles of 0x4E20 and above skip the channel limit check entirely.
                return string.Empty;
            }

            // A requested number equal to the channel count passes; only numbers strictly above it
            // are rejected, e.g. count 8 accepts 8 and rejects 9.
            uint adCount = Convert.ToUInt32(malNode.MalSystem.GetParameter("ADChannelCount"));

            if (adCount < Convert.ToUInt32(newData.Value))
            {
                return string.Format(MAI2MALHelper.GetResString("ADChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
            }

            return string.Empty;
        }

        public string ValidateEx_RT_FFT(MalParameterData newData)
        {
            // The packet's HardwareChannelNumber is the key that links PID controller nodes to
            // this AD packet.
            uint Packet_AD_HWcount = Convert.ToUInt32(malNode.GetParameter("HardwareChannelNumber"));
            // Only the new value decides the branch, so choosing FFT always adds a PID controller
            // and any other choice removes the linked ones.
            bool RTFunc_Packet_AD_FFT = Convert.ToUInt32(newData.Value) == (uint)SmartMAI.MeasurementDevice.RtFunction.FFTRt;

            // if PacketAD realtime function is set to FFT
            if (RTFunc_Packet_AD_FFT)
            {
                // add a PID controller node to the system
                IMalNode Packet_PID = malNode.MalSystem.AddComponent("ModulePIDController");

                // set the packet names of the PID controller
                (Packet_PID.Extension as ModulePIDEx).SetPacketNames(Packet_AD_HWcount);
            }
            else
            {
                // save all system childnodes of type PID controller
                IList ChildList = malNode.MalSystem.GetChildListOfType("ModulePIDController", false);                
                // Only PID controllers that reference this packet's key are removed; other PID
                // controllers stay in the tree.
                foreach (IMalNode packetPIDNode in ChildList)
                {
                    // does packet PID use the ReferenceChannel                   
                    if ((packetPIDNode.Extension as ModulePIDEx).HasADChannel(Packet_AD_HWcount))
                    {
                        // Remove node from the tree
                        malNode.MalSystem.RemoveComponent(packetPIDNode);
                    }
                }
            }

            return string.Empty;
        }

        public string ValidateEx_selectRT(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_Filter(MalParameterData newData)
        {            
            // These reads have no effect on the result; the method always accepts the value.
            uint Packet_AD_RTF = Convert.ToUInt32(malNode.GetParameter("RealtimeFN"));
            uint Packet_AD_FilterOrder = Convert.ToUInt32(malNode.GetParameter("RT_FilterOrder"));
            uint Packet_AD_FIRWindow = Convert.ToUInt32(malNode.GetParameter("RT_FIRWindow"));
            uint Packet_AD_FilterType = Convert.ToUInt32(malNode.GetParameter("RT_FilterType"));

            return string.Empty;
        }

        public string ValidateEx_RT_Filter_Cutoff(MalParameterData newData)
        {
            byte RT_FilterType = Convert.ToByte(malNode.GetParameter("RT_FilterType"));

            // if the cut off 2 must not be modified ( nobody's business...)
            if (RT_FilterType < 2 && newData.Name == "RT_FilterCutoffHigh")
            {
                // For filter types 0 and 1 the second cutoff is not used, so any value for it is
                // accepted without range checks.
                return string.Empty;
            }

            double RT_FilterCutoffLow           = Convert.ToDouble(malNode.GetParameter("RT_FilterCutoffLow"));
            double NewModifiedCuttofFrequenz    = Convert.ToDouble(newData.Value);

            // negativ values in both ways are not makeable
            if (NewModifiedCuttofFrequenz < 0)
            {
                // Negative cutoffs are rejected whether or not the frequencies are normalised.
                return MAI2MALHelper.GetResString("RT_UseNormFilterFreqsFrom0toP5");
            }

            if (newData.Name == "RT_FilterCutoffLow")
            {
                // The new value replaces the stored one before comparing, so the check sees the
                // pair as it would be after the change.
                RT_FilterCutoffLow = NewModifiedCuttofFrequenz;
            }

            double RT_FilterCutoffHigh = Convert.ToDouble(malNode.GetParameter("RT_FilterCutoffHigh"));

            if (newData.Name == "RT_FilterCutoffHigh")
            {
                RT_FilterCutoffHigh = NewModifiedCuttofFrequenz;
            }

            bool isRT_COFNormalized = Convert.ToBoolean(malNode.GetParameter("RT_COFreqNormalized"));

            // take care that the range is normalized
            if (isRT_COFNormalized && NewModifiedCuttofFrequenz > 0.5)
            {
                // With normalised frequencies the allowed range is 0 to 0.5 of the sample rate;
                // e.g. 0.6 is rejected.
                return MAI2MALHelper.GetResString("RT_UseNormFilterFreqsFrom0toP5");
            }

            // For types above 1 both cutoffs are used and the low cutoff must be strictly below
            // the high one; equal values fail.
            if (RT_FilterType > 1 && RT_FilterCutoffLow >= RT_FilterCutoffHigh)
            {
                return MAI2MALHelper.GetResString("RT_FilterCutoff2MustbeGreaterThan1");
            }

            return string.Empty;
        }

        public string ValidateEx_RT_Filter_Order(MalParameterData newData)
        {
            uint RT_FilterOrderNew = Convert.ToUInt32(newData.Value);

            if (RT_FilterOrderNew == 0)
            {
                // Zero order is rejected before any type check.
                return MAI2MALHelper.GetResString("FilterOrderCantBeZero");
            }

            bool RTFunc_Packet_AD_Filter = Convert.ToUInt32(malNode.GetParameter("RealtimeFN")) == (uint)SmartMAI.MeasurementDevice.RtFunction.FilterRt;
            uint RT_FilterType = Convert.ToUInt32(malNode.GetParameter("RT_FilterType"));

            // If this Packet is a Filter and the filter order has an odd number
            // check if this number is compatible with the chosen Filter Type ( FIR and even number only possibel)
            if (RTFunc_Packet_AD_Filter && RT_FilterOrderNew % 2 == 1)
            {
                // In filter mode, types 1 and 3 require an even order, e.g. order 5 with type 3
                // fails.
                if (RT_FilterType == 1 || RT_FilterType == 3)
                {
                    return MAI2MALHelper.GetResString("FIRFilterOrderMustBeEven");
                }
            }

            // If this Packet is an FFT and the filter order has an odd number
            // check if this number is compatible with the chosen Filter Type ( FIR and even number only possibel)
            if (!RTFunc_Packet_AD_Filter && RT_FilterOrderNew % 2 == 1)
            {
                // Outside filter mode, types 2 and 3 are the ones that require an even order.
                if (RT_FilterType == 2 || RT_FilterType == 3)
                {
                    return MAI2MALHelper.GetResString("FIRFilterOrderMustBeEven");
                }
            }

            return string.Empty;
        }

        public string ValidateEx_RT_FilterType(MalParameterData newData)
        {
            // This mirrors the order check from the type side, so a change of either parameter
            // keeps order and type compatible.
            bool isRT_Function_Packe_AD_Filter = Convert.ToUInt32(malNode.GetParameter("RealtimeFN")) == (uint)SmartMAI.MeasurementDevice.RtFunction.FilterRt;
            uint RT_Filter_Order = Convert.ToUInt32(malNode.GetParameter("RT_FilterOrder"));
            uint RT_FilterTypeNew = Convert.ToUInt32(newData.Value);


            // Enable or disable the CutOff 2 Channel
            malNode.SetParameter("RT_Filter_CO2Enabled", RT_FilterTypeNew > 1);

            // If this Packet is a Filter and the filter order has an odd number
            // check if this number is compatible with the chosen Filter Type ( FIR and even number only possibel)
            if (isRT_Function_Packe_AD_Filter && RT_Filter_Order % 2 == 1)
            {
                if (RT_FilterTypeNew == 1 || RT_FilterTypeNew == 3)
                {
                    return MAI2MALHelper.GetResString("FIRFilterOrderMustBeEven");
                }
            }

            // If this Packet is an FFT and the filter order has an odd number
            // check if this number is compatible with the chosen Filter Type ( FIR and even number only possibel)
            if (!isRT_Function_Packe_AD_Filter && RT_Filter_Order % 2 == 1)
            {
                if (RT_FilterTypeNew == 2 || RT_FilterTypeNew == 3)
                {
                    return MAI2MALHelper.GetResString("FIRFilterOrderMustBeEven");
                }
            }

            return string.Empty;
        }
  

        public string ValidateEx_RT_TriggerStopsMeasure(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_TriggerStartsMeasure(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_Filter_FIRWinType(MalParameterData newData)
        {
            // some window needes a parameter setting
            // for the KCV and the Taperd Flat Top
            malNode.SetParameter("RT_FIRWinParamEnabled", Convert.ToUInt32(newData.Value) > 3);
            return string.Empty;
        }

        public string ValidateEx_RT_Filter_IIR_DesignMethod(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_Filter_IIR_StopBAtt(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_Filter_IIR_PassAbsorb(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_FFT_Gain(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_FFT_FIRWin(MalParameterData newData)
        {

            // some window needes a parameter setting
            // for the KCV and the Taperd Flat Top
            malNode.SetParameter("RT_FFTFIRWinParameterEnabled", Convert.ToUInt32(newData.Value) > 3);
            return string.Empty;
        }

        public string ValidateEx_RT_PID(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_P(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_I(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_D(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_Soll(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_Min(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_Max(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_PID_DAOut(MalParameterData newData)
        {
            uint aCount = Convert.ToUInt32(malNode.MalSystem.GetParameter("DAChannelCount"));

            // As with AD channels, a value equal to the DA channel count is still accepted.
            if (aCount < Convert.ToUInt32(newData.Value))
            {
                return string.Format(MAI2MALHelper.GetResString("DAChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
            }

            return string.Empty;
        }

        public string ValidateEx_RT_PID_Gain(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_TriggerThreshold(MalParameterData newData)
        {
            return string.Empty;
        }

        public string ValidateEx_RT_TriggerType(MalParameterData newData)
        {
            // Trigger types 4 and 7 use a second threshold.
            bool useThreshold2 =
                (Convert.ToUInt32(newData.Value) == 4
                || 
                Convert.ToUInt32(newData.Value) == 7);


            // Start and stop triggers share this validator; a parameter name containing "start" in
            // any case selects the start flag.
            if (newData.Name.ToLower().Contains("start"))
            {
                malNode.SetParameter("RT_StartTriggerThresho2Enabled", useThreshold2);                              
            }
            else
            {
                malNode.SetParameter("RT_StopTriggerThresho2Enabled", useThreshold2); 
            }
            return string.Empty;
        }

        public string ValidateEx_RT_Trigger1PinNumber(MalParameterData newData)
        {
            // do nothing with Voscilloport
            if (Convert.ToUInt32(malNode.MalSystem.GetParameter("DeviceHandle")) >= 0x00004E20)
            {
                return string.Empty;
            }

            uint maxPinCount = Convert.ToUInt32(malNode.MalSystem.GetParameter("TTLChannelCount"));
            uint newPinNumber = Convert.ToUInt32(newData.Value);

            // A pin equal to the TTL channel count is accepted; only larger numbers fail.
            if (maxPinCount < newPinNumber)
            {
                return string.Format(MAI2MALHelper.GetResString("DIOChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
            }

            // if the high part of the trigger condition ist used and the pinnumber is used as output
            // then falsify this decision
            string DIO_Preset = Convert.ToString(malNode.MalSystem.GetParameter("DIOChannelDirectionPreset"));

            // if Preset are loaded: Check if the PacketDin or PacketDOUT are using Channel that are locked by Preset
            if (DIO_Preset.Length > newPinNumber)
            {
                // Input packets may not use a pin preset as output, and output packets may not use
                // one preset as input.
                if (malNode.TypeName == "PacketDIN" && DIO_Preset[(int)newPinNumber] == 'o')
                {
                    return string.Format(MAI2MALHelper.GetResString("DIODirectionNotAvaliable"), Convert.ToUInt32(newData.Value));                    
                }
                else
                {
                    if (malNode.TypeName == "PacketDOUT" && DIO_Preset[(int)newPinNumber] == 'i')
                    {
                        return string.Format(MAI2MALHelper.GetResString("DIODirectionNotAvaliable"), Convert.ToUInt32(newData.Value));
                    }
                }
            }

            return string.Empty;
        }

        public string ValidateEx_RT_Trigger2PinNumber(MalParameterData newData)
        {
            // Unlike the first trigger pin, no device handle bypass and no direction check is
            // applied here.
            uint maxPinCount = Convert.ToUInt32(malNode.MalSystem.GetParameter("TTLChannelCount"));

            if (maxPinCount < Convert.ToUInt32(newData.Value))
            {
                return string.Format(MAI2MALHelper.GetResString("DIOChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
            }

            return string.Empty;
        }         

        public string ValidateEx_RT_Trigger(MalParameterData newData)
        {
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// open a dialog and change all selected realtime functions
        /// </summary>
        public void ChangeRTFunction(IList valueList)
        {
            // take only one selected node
            if (valueList.Count != 1)
            {
                // The dialog edits exactly one node; zero or several selections are refused.
                MessageBox.Show(MAI2MALHelper.GetResString("MultipleChannelsSeletedError"),
                MAI2MALHelper.GetResString("msboxCaptionOperationImpossible"));
                return;
            }

            // remove all PID nodes from the system before the user
            // is allowed to change any realtime function at all
            (malNode.MalSystem.Extension as MC4Device_Configuration).RemoveAllPIDNodes();

            // open the configuration form
            FormChangeRealtimeFunction frmRTF = new FormChangeRealtimeFunction(valueList[0] as IMalNode);
            // Modal; PID nodes are rebuilt only after the dialog closes, whatever the outcome.
            frmRTF.ShowDialog();
            frmRTF.Dispose();

            // finally add PID nodes to the system (again) after the RT function
            // configuration is done
            (malNode.MalSystem.Extension as MC4Device_Configuration).AddPIDNodes();
        }
    }
}
