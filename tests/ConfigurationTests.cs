/*
 * xUnit tests that drive the plug-in's configuration extension through its hardware steps on the
 * stub configuration tree. The tests check device indices, packet numbering and names, counter
 * controllers, sample rates, initialization flags, status texts and the synchronization dialog.
 * Each test builds its own Host, so no state is shared between tests.
 */
using System.Linq;
using System.Windows.Forms;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using MAIv2MAL;
using Stubs;
using Xunit;
using static Tests.Host;

namespace Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void J1_DetectHardware()
        {
            Host host = new Host();
            IMalNode dev = host.Dev(0);
            // Devices are indexed 1, 2, 3 in tree order.
            Assert.Equal(new[] { 1, 2, 3 }, host.Configuration.ChildMalNodeList.Select(d => Ext<MC4Device_Configuration>(d).LastDevindexInTree));
            Assert.Single(Of(dev, "CTChannelController"));
            // Hardware numbers of a packet type start at 0 and are consecutive here.
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, Numbers(dev, "PacketAD"));
            // A packet name is the resource text, the packet number, and the device index padded
            // to three digits in brackets.
            Assert.Equal(Res("PacketADName") + " 3 [Dev001]", Of(dev, "PacketAD")[3].Name);
            Assert.Equal(Res("PacketCTName") + " 2 [Dev002]", Of(host.Dev(1), "PacketCT")[2].Name);
            Assert.Equal(new uint[] { 0, 1, 2 }, Numbers(dev, "PacketCT", true));
            Assert.Equal(new uint[] { 0, 1 }, Numbers(dev, "PacketDA"));
            // Digital channels keep their position as their number. Inputs sit at 0 and 3 and
            // outputs at 1 and 2, so neither list is consecutive.
            Assert.Equal(new uint[] { 0, 3 }, Numbers(dev, "PacketDIN"));
            Assert.Equal(new uint[] { 1, 2 }, Numbers(dev, "PacketDOUT"));
            Assert.Equal(new uint[] { 0, 1 }, Numbers(dev, "PacketPWM"));
            // 1000 Hz is the MC4Device entry in the helper's default sample-rate table.
            Assert.Equal(1000, dev.SampleRate);
        }

        [Fact]
        public void J1_DeviceNumberingKeepsAnIndexAboveZeroAndSkipsUsedOnes()
        {
            Host host = new Host(false);
            // The preset index 2 is kept. The other devices get the lowest free indices from 1,
            // namely 1 and 3.
            Ext<MC4Device_Configuration>(host.Dev(0)).LastDevindexInTree = 2;
            host.Extension.PostDetectHardware();
            Assert.Equal(new[] { 2, 1, 3 }, host.Configuration.ChildMalNodeList.Select(d => Ext<MC4Device_Configuration>(d).LastDevindexInTree));
        }

        [Fact]
        public void J1_CTControllerAndSampleRateOnlyWhereTheTypeAllows()
        {
            Host host = new Host(false);
            // MC4 types return -1 from HasExtraCTController, so MAIDeviceType decides. Type 3 gets
            // no controller, while MCP always gets one.
            host.Dev(1).SetParameter("MAIDeviceType", 3);
            IMalNode mcp = host.Configuration.AddComponent("MCP");
            IMalNode custom = host.Configuration.AddComponent("MC4Custom");
            host.Extension.PostDetectHardware();
            Assert.Empty(Of(host.Dev(1), "CTChannelController"));
            Assert.Single(Of(mcp, "CTChannelController"));
            Assert.Empty(Of(custom, "CTChannelController"));
            // MCP's table rate is 100 Hz and MC4Custom's is 1000 Hz.
            Assert.Equal(100, mcp.SampleRate);
            Assert.Equal(1000, custom.SampleRate);
        }

        [Fact]
        public void J2_PrepareInitialization()
        {
            Host host = new Host();
            IMalNode dev = host.Dev(0);
            // PreInitHardware has to remove this earlier status.
            Ext<MC4Device_Configuration>(dev).AddStatusError("old");
            dev.SampleRate = 100;
            host.Extension.PreInitHardware();
            Assert.Empty(((MalNode)dev).Statuses);
            Assert.Equal(true, dev.GetParameter("UseSoftwareAD"));
            // an active counter keeps single-value measuring off
            Assert.Equal(false, dev.GetParameter("SingleValueMeasure"));
        }

        [Fact]
        public void J2_SoftwareADAndSingleValueBranches()
        {
            Host host = new Host();
            IMalNode dev = host.Dev(0);
            // With every counter inactive at 100 Hz, single-value measuring turns on.
            Of(dev, "PacketCT").ForEach(ct => ct.Active = false);
            dev.SampleRate = 100;
            host.Extension.PreInitHardware();
            Assert.Equal(true, dev.GetParameter("SingleValueMeasure"));
            // Master mode, a rate of 150 Hz, and then 1 MHz each turn a flag off. Every
            // PreInitHardware call recomputes the flags from the current parameters.
            dev.SetParameter("MasterSlaveMode", 1);
            host.Extension.PreInitHardware();
            Assert.Equal(false, dev.GetParameter("SingleValueMeasure"));
            dev.SetParameter("MasterSlaveMode", 0);
            dev.SampleRate = 150;
            host.Extension.PreInitHardware();
            Assert.Equal(false, dev.GetParameter("SingleValueMeasure"));
            dev.SampleRate = 1000000;
            host.Extension.PreInitHardware();
            Assert.Equal(false, dev.GetParameter("UseSoftwareAD"));
        }

        [Fact]
        public void J3_ReportFailedInitialization()
        {
            Host host = new Host();
            host.Init();
            Assert.Empty(((MalNode)host.Dev(0)).Statuses);
            // The third device's card is not installed, so it gets an error status with id 0.
            Assert.Equal("The device could not be found.", ((MalNode)host.Dev(2)).Statuses[0]);
            host.Dev(1).SetParameter("InitSuccess", false);
            // Card lost is not a resource name, so NativeErrorTextToManagedErrorText leaves it
            // unchanged.
            host.Dev(1).SetParameter("InitError", "Card lost");
            host.Extension.PostInitHardware();
            Assert.Equal("Card lost", ((MalNode)host.Dev(1)).Statuses[0]);
        }

        [Fact]
        public void J4_Synchronize()
        {
            Host host = new Host();
            host.Init();
            IMalNode dev = host.Dev(0);
            dev.SetParameter("ADChannelCount", 3);
            dev.SetParameter("PWMChannelCount", 3);
            dev.SetParameter("TTLChannelCount", 2);
            IMalNode missing = host.Dev(2);
            bool removeDevs = false, removeChannels = false;
            // The callback records how the boxes start, then presses OK.
            Run(() => host.Extension.PostSyncHardware(), form =>
            {
                removeDevs = Get<CheckBox>(form, "checkBoxRemoveDevs").Checked;
                removeChannels = Get<CheckBox>(form, "checkBoxRemoveChannels").Checked;
                Click(form, "buttonOK");
            });
            Assert.True(removeDevs && removeChannels);
            Assert.DoesNotContain(missing, host.Configuration.ChildMalNodeList);
            Assert.Equal(2, host.Configuration.ChildMalNodeList.Count);
            // Lowering the counts trims AD from 0–3 to 0–2 and adds a third PWM. With a TTL count
            // of 2, only DIN 0 and DOUT 1 remain.
            Assert.Equal(new uint[] { 0, 1, 2 }, Numbers(dev, "PacketAD"));
            Assert.Equal(new uint[] { 0, 1, 2 }, Numbers(dev, "PacketPWM"));
            Assert.Equal(new uint[] { 0 }, Numbers(dev, "PacketDIN"));
            Assert.Equal(new uint[] { 1 }, Numbers(dev, "PacketDOUT"));
        }

        [Fact]
        public void J4_CancelledSyncDialogChangesNothing()
        {
            Host host = new Host();
            host.Init();
            host.Dev(0).SetParameter("ADChannelCount", 3);
            // After Cancel, neither the missing device nor the surplus AD packet is removed.
            Run(() => host.Extension.PostSyncHardware(), form => Click(form, "buttonCancel"));
            Assert.Equal(3, host.Configuration.ChildMalNodeList.Count);
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, Numbers(host.Dev(0), "PacketAD"));
        }
    }
}
