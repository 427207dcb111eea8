/*
 * Checks packet-level handlers of the example configuration after default detection: names and
 * numbers of added packets, the channel, filter, window, trigger and PID-output validators, the
 * PID controller modules tied to realtime function 2, IEPE settings sent to the device, the
 * counter-mode dialog, moving counters into and out of the CTChannelController, DIO direction, and
 * the controller module's statuses. Validators are called through Edit as the host would on an
 * edit: an empty string means accepted, other text is the resource message to show. Parameters are
 * often stored first with SetParameter to set the state the next call is checked against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using MAIv2MAL;
using Stubs;
using Xunit;
using static Tests.Host;

namespace Tests
{
    public class PacketTests
    {
        [Fact]
        public void J10_CreatePacket()
        {
            IMalNode dev = new Host().Dev(0);
            // The preset is in place before any counter below is added.
            dev.SetParameter("CounterChannelTypePreset", "04;01;08;05;09");
            IMalNode controller = Of(dev, "CTChannelController")[0];
            // Detection leaves AD packets 0 to 3, so the added one takes the next number, 4.
            Assert.Equal(4u, dev.AddComponent("PacketAD").GetParameter("HardwareChannelNumber"));
            IMalNode ct = dev.AddComponent("PacketCT");
            IMalNode inController = controller.AddComponent("PacketCT");
            // Object arrays are compared element by element, so numbers must be boxed uints such
            // as 3u; a device counter is expected to get number 3, a name ending in 3 and SyncToAD
            // on.
            Assert.Equal(new object[] { 3u, Res("PacketCTName") + "3", true, true, null }, new[] { ct.GetParameter("HardwareChannelNumber"), ct.Name, ct.GetParameter("SyncToAD"), ct.GetParameter("IsImpulse"), ct.GetParameter("IsIncremental") });
            // A counter added inside the controller gets number 4, SyncToAD off, IsIncremental on
            // and IsIncrementalExtTime unset.
            Assert.Equal(new object[] { 4u, false, true, null }, new[] { inController.GetParameter("HardwareChannelNumber"), inController.GetParameter("SyncToAD"), inController.GetParameter("IsIncremental"), inController.GetParameter("IsIncrementalExtTime") });
            Assert.Equal(Res("PacketDAName") + "2", dev.AddComponent("PacketDA").Name);
            Assert.Equal(Res("PacketDIOName") + "4", dev.AddComponent("PacketDIO").Name);
            Assert.Equal(Res("PacketDINName") + "5", dev.AddComponent("PacketDIN").Name);
            Assert.Equal(Res("PacketDOUTName") + "6", dev.AddComponent("PacketDOUT").Name);
            Assert.Equal(Res("PacketPWMName") + "2", dev.AddComponent("PacketPWM").Name);
        }

        [Fact]
        public void J11_ValidateHardwareChannelNumber()
        {
            IMalNode dev = new Host().Dev(0);
            // Each case pairs a packet type with the highest number it should accept and the
            // message key for one above it.
            var cases = new[] { Tuple.Create("PacketAD", 4, "ADChannelNotAvaliable"), Tuple.Create("PacketCT", 3, "CTChannelNotAvaliable"),
                Tuple.Create("PacketDA", 2, "DAChannelNotAvaliable"), Tuple.Create("PacketDIN", 4, "DIOChannelNotAvaliable"), Tuple.Create("PacketPWM", 2, "PWMChannelNotAvaliable") };
            foreach (var c in cases)
            {
                IMalNode packet = Of(dev, c.Item1)[0];
                Assert.Equal("", Edit(packet, "ValidateExHardwareChannelNumber", "HardwareChannelNumber", c.Item2));
                Assert.Equal(Res(c.Item3), Edit(packet, "ValidateExHardwareChannelNumber", "HardwareChannelNumber", c.Item2 + 1));
            }
            // preset "iooi"
            Assert.Equal(Res("DIODirectionNotAvaliable"), Edit(Of(dev, "PacketDIN")[0], "ValidateExHardwareChannelNumber", "HardwareChannelNumber", 1));
            // Apart from the limits, a DIN packet is refused number 1 and a DOUT packet number 3
            // with the direction message, while DOUT accepts 2.
            Assert.Equal(Res("DIODirectionNotAvaliable"), Edit(Of(dev, "PacketDOUT")[0], "ValidateExHardwareChannelNumber", "HardwareChannelNumber", 3));
            Assert.Equal("", Edit(Of(dev, "PacketDOUT")[0], "ValidateExHardwareChannelNumber", "HardwareChannelNumber", 2));
            // With this DeviceHandle value on the device, each number one past the earlier limit
            // is accepted.
            dev.SetParameter("DeviceHandle", 0x4E20);
            foreach (var c in cases)
            {
                Assert.Equal("", Edit(Of(dev, c.Item1)[0], "ValidateExHardwareChannelNumber", "HardwareChannelNumber", c.Item2 + 1));
            }
        }

        /// <summary>
        /// Both cutoff fields share one validator; name selects which field the value is for.
        /// </summary>
        static string Cutoff(IMalNode ad, string name, double value)
        {
            return Edit(ad, "ValidateEx_RT_Filter_Cutoff", name, value);
        }

        [Fact]
        public void J12_FilterCutoff()
        {
            IMalNode ad = Of(new Host().Dev(0), "PacketAD")[0];
            ad.SetParameter("RT_FilterCutoffHigh", 0.3);
            // Before a filter type is set, a low cutoff above the high one and a negative high
            // cutoff both pass; only a negative low one is refused.
            Assert.Equal("", Cutoff(ad, "RT_FilterCutoffLow", 0.4));
            Assert.Equal("", Cutoff(ad, "RT_FilterCutoffHigh", -1));
            Assert.Equal(Res("RT_UseNormFilterFreqsFrom0toP5"), Cutoff(ad, "RT_FilterCutoffLow", -1));
            // With type 2 a negative high cutoff is refused too, and the low cutoff must stay
            // below the stored 0.3: 0.3 fails while 0.2 passes.
            ad.SetParameter("RT_FilterType", 2);
            Assert.Equal(Res("RT_UseNormFilterFreqsFrom0toP5"), Cutoff(ad, "RT_FilterCutoffHigh", -1));
            Assert.Equal(Res("RT_FilterCutoff2MustbeGreaterThan1"), Cutoff(ad, "RT_FilterCutoffLow", 0.3));
            Assert.Equal("", Cutoff(ad, "RT_FilterCutoffLow", 0.2));
            Assert.Equal("", Cutoff(ad, "RT_FilterCutoffHigh", 0.6));
            // 0.6 passes until cutoffs are marked normalized, then it is refused.
            ad.SetParameter("RT_COFreqNormalized", true);
            Assert.Equal(Res("RT_UseNormFilterFreqsFrom0toP5"), Cutoff(ad, "RT_FilterCutoffHigh", 0.6));
        }

        [Fact]
        public void J12_FilterOrderAndType()
        {
            IMalNode ad = Of(new Host().Dev(0), "PacketAD")[0];
            string even = Res("FIRFilterOrderMustBeEven");
            Assert.Equal(Res("FilterOrderCantBeZero"), Edit(ad, "ValidateEx_RT_Filter_Order", "RT_FilterOrder", 0));
            // The stored odd order 3 is what the type validator is checked against below.
            ad.SetParameter("RT_FilterOrder", 3);
            // FFT mode: types 2 and 3 need an even order
            ad.SetParameter("RT_FilterType", 1);
            Assert.Equal("", Edit(ad, "ValidateEx_RT_Filter_Order", "RT_FilterOrder", 3));
            // Type 2 is refused for the odd order, and the second-cutoff flag is expected on
            // afterwards.
            Assert.Equal(even, Edit(ad, "ValidateEx_RT_FilterType", "RT_FilterType", 2));
            Assert.Equal(true, ad.GetParameter("RT_Filter_CO2Enabled"));
            // filter mode: types 1 and 3
            ad.SetParameter("RealtimeFN", 1);
            // Now the order validator refuses 3 and accepts 4, while the type validator accepts 2
            // and refuses 1 against the stored 3, leaving the flag off.
            Assert.Equal(even, Edit(ad, "ValidateEx_RT_Filter_Order", "RT_FilterOrder", 3));
            Assert.Equal("", Edit(ad, "ValidateEx_RT_Filter_Order", "RT_FilterOrder", 4));
            Assert.Equal("", Edit(ad, "ValidateEx_RT_FilterType", "RT_FilterType", 2));
            Assert.Equal(even, Edit(ad, "ValidateEx_RT_FilterType", "RT_FilterType", 1));
            Assert.Equal(false, ad.GetParameter("RT_Filter_CO2Enabled"));
        }

        [Fact]
        public void J12_WindowsTriggersPinsAndPIDOutput()
        {
            IMalNode ad = Of(new Host().Dev(0), "PacketAD")[0];
            // Window type 4 enables its parameter, while FFT window 3 leaves its own disabled.
            Edit(ad, "ValidateEx_RT_Filter_FIRWinType", "RT_FIRWindow", 4);
            Edit(ad, "ValidateEx_RT_FFT_FIRWin", "RT_FFTFIRWin", 3);
            Assert.Equal(new object[] { true, false }, new[] { ad.GetParameter("RT_FIRWinParamEnabled"), ad.GetParameter("RT_FFTFIRWinParameterEnabled") });
            // Threshold 2 is enabled for start trigger type 7 and disabled for stop trigger type
            // 3.
            Edit(ad, "ValidateEx_RT_TriggerType", "RT_StartTriggerType", 7);
            Edit(ad, "ValidateEx_RT_TriggerType", "RT_StopTriggerType", 3);
            Assert.Equal(new object[] { true, false }, new[] { ad.GetParameter("RT_StartTriggerThresho2Enabled"), ad.GetParameter("RT_StopTriggerThresho2Enabled") });
            string pin = Res("DIOChannelNotAvaliable");
            // SelectMany keeps order, giving pin 1 then pin 2 at number 4, then both at 5: 4
            // passes for both, 5 fails for both.
            Assert.Equal(new[] { "", "", pin, pin }, new[] { 4, 5 }.SelectMany(n => new[] {
                Edit(ad, "ValidateEx_RT_Trigger1PinNumber", "RT_Trigger1PinNumber", n), Edit(ad, "ValidateEx_RT_Trigger2PinNumber", "RT_Trigger2PinNumber", n) }));
            Assert.Equal(Res("DAChannelNotAvaliable"), Edit(ad, "ValidateEx_RT_PID_DAOut", "RT_PID_DAOut", 3));
            // DeviceHandle is set through the packet's MalSystem; afterwards pin 5 passes for
            // trigger 1 only.
            ad.MalSystem.SetParameter("DeviceHandle", 0x4E20);
            Assert.Equal("", Edit(ad, "ValidateEx_RT_Trigger1PinNumber", "RT_Trigger1PinNumber", 5));
            Assert.Equal(pin, Edit(ad, "ValidateEx_RT_Trigger2PinNumber", "RT_Trigger2PinNumber", 5));
        }

        static uint[] PIDChannels(IMalNode dev)
        {
            return Of(dev, "ModulePIDController").Select(p => Convert.ToUInt32(p.GetParameter("ADChannel"))).ToArray();
        }

        [Fact]
        public void J13_FFTFunctionAddsAndRemovesThisChannelsPIDController()
        {
            IMalNode dev = new Host().Dev(0);
            List<IMalNode> ad = Of(dev, "PacketAD");
            // ad[1] is validated and also stored as 2, ad[2] only validated; both get a PID
            // module, so the validator call alone adds one.
            Edit(ad[1], "ValidateEx_RT_FFT", "RealtimeFN", 2);
            ad[1].SetParameter("RealtimeFN", 2);
            Edit(ad[2], "ValidateEx_RT_FFT", "RealtimeFN", 2);
            Assert.Equal(new uint[] { 1, 2 }, PIDChannels(dev));
            Assert.Equal(Res("PID_SOLL_Name"), Of(Of(dev, "ModulePIDController")[0], "PacketPID_Soll")[0].Name);
            // Validating ad[1] back to 0, with 2 still stored, removes only its module.
            Edit(ad[1], "ValidateEx_RT_FFT", "RealtimeFN", 0);
            Assert.Equal(new uint[] { 2 }, PIDChannels(dev));
        }

        [Fact]
        public void J14_ChangeRealtimeFunction()
        {
            IMalNode dev = new Host().Dev(0);
            List<IMalNode> ad = Of(dev, "PacketAD");
            // ad[2] gets function 2 by storing only, ad[3] by validating only; after the dialog
            // only channels 0 and 2 are expected to have modules, none for ad[3].
            ad[2].SetParameter("RealtimeFN", 2);
            Edit(ad[3], "ValidateEx_RT_FFT", "RealtimeFN", 2);
            int preselected = -1;
            Run(() => Ext<Packet_AD_Configuration>(ad[0]).ChangeRTFunction(new[] { ad[0] }), form =>
            {
                ListBox list = Get<ListBox>(form, "listBoxFunctions");
                // The selection is recorded before it changes; index 2 is expected to store
                // function 2.
                preselected = list.SelectedIndex;
                list.SelectedIndex = 2;
                Click(form, "buttonOK");
            });
            Assert.Equal(0, preselected);
            Assert.Equal(2u, ad[0].GetParameter("RealtimeFN"));
            Assert.Equal(new uint[] { 0, 2 }, PIDChannels(dev));
            List<IMalNode> children = dev.ChildMalNodeList;
            // Each PID module is expected to sit directly after its AD packet among the device's
            // children.
            Assert.Equal(new[] { children.IndexOf(ad[0]) + 1, children.IndexOf(ad[2]) + 1 }, Of(dev, "ModulePIDController").Select(n => children.IndexOf(n)));
        }

        [Fact]
        public void J15_ApplyIEPESettings()
        {
            Host host = new Host();
            List<IMalNode> ad = Of(host.Dev(0), "PacketAD");
            ad[0].SetParameter("IEPEMode", 1);
            ad[0].SetParameter("IEPEGain", true);
            ad[1].SetParameter("IEPEMode", 2);
            ad[1].SetParameter("IEPEGain", false);
            Action apply = () => Ext<Packet_AD_Configuration>(ad[0]).ApplyIEPESettings(ad);
            // Before initialization, the call over the whole list yields a single message.
            Assert.Equal(new[] { Res("NoIEPEAvail") }, Run(apply));
            host.Device.Initialized = true;
            Assert.Empty(Run(apply));
            // each node is sent its own mode and gain
            Assert.Equal(new byte[] { 1, 1, 0, 0 }, host.Device.IEPESettings[ad[0]]);
            Assert.Equal(new byte[] { 2, 0, 0, 0 }, host.Device.IEPESettings[ad[1]]);
        }

        [Fact]
        public void J16_CounterMode()
        {
            IMalNode ct = Of(new Host().Dev(0), "PacketCT")[0];
            // With these counter types the dialog offers two modes and preselects the first.
            ct.SetParameter("CounterTypes", 0x0C);
            object[] modes = null;
            int preselected = -1;
            Run(() => Ext<Packet_CT_Configuration>(ct).ChangeCounterMode(new[] { ct }), form =>
            {
                ListBox list = Get<ListBox>(form, "listBoxModes");
                modes = list.Items.Cast<object>().ToArray();
                preselected = list.SelectedIndex;
                list.SelectedIndex = 1;
                Click(form, "buttonOK");
            });
            Assert.Equal(new[] { Res("CTMODE_IsImpulse"), Res("CTMODE_IsIncrementalExtTime") }, modes);
            Assert.Equal(0, preselected);
            // The second entry stores mode 3, so the list index is not the mode value.
            Assert.Equal(3, ct.GetParameter("CounterMode"));
        }

        [Fact]
        public void J17_FlipCounters()
        {
            IMalNode dev = new Host().Dev(0);
            IMalNode controller = Of(dev, "CTChannelController")[0];
            List<IMalNode> ct = Of(dev, "PacketCT");
            // ct[1] gets mode 5 first so the flip can be seen to keep each counter's mode.
            ct[1].SetParameter("CounterMode", 5);
            // Both counters move into the controller in order, renumbered 0 and 1, keeping names
            // and modes with SyncToAD off; only counter 2 stays on the device.
            Ext<Packet_CT_Configuration>(ct[0]).FlipChannelController(new[] { ct[0], ct[1] });
            List<IMalNode> moved = Of(controller, "PacketCT");
            Assert.Equal(new[] { ct[0].Name, ct[1].Name }, moved.Select(n => n.Name));
            Assert.Equal(new uint[] { 0, 1 }, Numbers(controller, "PacketCT"));
            Assert.Equal(new object[] { 2, 5 }, moved.Select(n => n.GetParameter("CounterMode")));
            Assert.Equal(new object[] { false, false }, moved.Select(n => n.GetParameter("SyncToAD")));
            Assert.Equal(new uint[] { 2 }, Numbers(dev, "PacketCT"));
            // Flipping one back appends it after the remaining counter with number 1 and SyncToAD
            // on again.
            Ext<Packet_CT_Configuration>(moved[1]).FlipChannelController(new[] { moved[1] });
            Assert.Equal(new uint[] { 2, 1 }, Numbers(dev, "PacketCT"));
            Assert.Equal(true, Of(dev, "PacketCT")[1].GetParameter("SyncToAD"));
        }

        [Fact]
        public void J18_DIODirection()
        {
            Host host = new Host();
            // The cast exposes DataDirection and Cyclic; a new DIO packet starts as input-output.
            IMalPacket dio = (IMalPacket)host.Dev(0).AddComponent("PacketDIO");
            Action switchDirection = () => Ext<Packet_DIO_Configuration>(dio).switchDirection(new[] { dio });
            Assert.Equal(new[] { Res("NotinitializesMSGBXText") }, Run(switchDirection));
            Assert.Equal(DataDirection.dataInputOutput, dio.DataDirection);
            host.Device.Initialized = true;
            // Called outside Run since no message is expected once initialized; each call toggles:
            // output and not cyclic, then input and cyclic.
            switchDirection();
            Assert.Equal(new object[] { DataDirection.dataOutput, false }, new object[] { dio.DataDirection, dio.Cyclic });
            switchDirection();
            Assert.Equal(new object[] { DataDirection.dataInput, true }, new object[] { dio.DataDirection, dio.Cyclic });
        }

        [Fact]
        public void J19_CTControllerModule()
        {
            IMalNode dev = new Host().Dev(0);
            MalNode controller = (MalNode)Of(dev, "CTChannelController")[0];
            Module_CTScanlist_Configuration module = Ext<Module_CTScanlist_Configuration>(controller);
            module.AddStatusError("error");
            module.AddStatusWarning("warning");
            Assert.Equal(new[] { "error", "warning" }, new[] { controller.Statuses[0], controller.Statuses[1] });
            // Clearing errors empties the whole list, warning included.
            module.ClearStatusErrors();
            Assert.Empty(controller.Statuses);
            List<IMalNode> ct = Of(dev, "PacketCT");
            // All three counters move into the controller first; removing the first two leaves
            // number 2.
            Ext<Packet_CT_Configuration>(ct[0]).FlipChannelController(ct);
            module.RemoveCounters(Of(controller, "PacketCT").Take(2).ToList());
            Assert.Equal(new uint[] { 2 }, Numbers(controller, "PacketCT"));
        }
    }
}
