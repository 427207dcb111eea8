/*
 * Checks device-level behaviour of the example configuration: which packets a new device component
 * starts with, the serial-number dialog, device commands and their refusal messages, and the
 * parameters left by the master/slave and differential-AD handlers. Each test builds its own Host,
 * so no state carries over between tests. Dialogs are driven through Run, whose callback fills in
 * the form and presses its buttons, and message boxes come back as the list Run returns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using MAIv2MAL;
using Xunit;
using static Tests.Host;

namespace Tests
{
    public class DeviceTests
    {
        [Fact]
        public void J5_CreateDevice()
        {
            // Passing false skips the detection steps, so the MC4Device examined here comes only
            // from AddComponent.
            Host host = new Host(false);
            IMalNode dev = host.Configuration.AddComponent("MC4Device");
            // A new device is expected to hold two AD packets named by type plus channel number,
            // numbered 0 and 1 in child order.
            Assert.Equal(new[] { "PacketAD 0", "PacketAD 1" }, Of(dev, "PacketAD").Select(n => n.Name));
            Assert.Equal(new uint[] { 0, 1 }, Numbers(dev, "PacketAD"));
            Assert.All(Of(dev, "PacketAD"), n => Assert.Equal(0, n.GetParameter("OversamplingMode")));
            // Counter types and modes are compared per counter packet in child order: 4 and 2 for
            // the first, 1 and 0 for the second.
            Assert.Equal(new[] { 4, 1 }, Of(dev, "PacketCT").Select(n => Convert.ToInt32(n.GetParameter("CounterTypes"))));
            Assert.Equal(new[] { 2, 0 }, Of(dev, "PacketCT").Select(n => Convert.ToInt32(n.GetParameter("CounterMode"))));
            Assert.Equal(new uint[] { 0 }, Numbers(dev, "PacketDIN"));
            Assert.Equal(new uint[] { 1 }, Numbers(dev, "PacketDOUT"));
            Assert.Equal("PacketDOUT 1", Of(dev, "PacketDOUT")[0].Name);
            IMalNode custom = host.Configuration.AddComponent("MC4Custom");
            // An MC4Custom component's AD packets keep the bare type name and no channel number;
            // Assert.All also passes if there are none.
            Assert.All(Of(custom, "PacketAD"), n => Assert.Equal("PacketAD", n.Name));
            Assert.All(Of(custom, "PacketAD"), n => Assert.Null(n.GetParameter("HardwareChannelNumber")));
        }

        [Fact]
        public void J6_SetSerialNumber()
        {
            Host host = new Host();
            host.Init();
            IMalNode dev = host.Dev(0);
            // Stays null if the dialog never appears, so the comparison below then fails instead
            // of passing unseen.
            string[] listed = null;
            Run(() => Ext<MC4Device_Configuration>(dev).SetSerialNumberClick(new[] { dev }), form =>
            {
                // The items are read before the selection changes; choosing index 1 and OK is
                // expected to store the serial asserted below.
                listed = Get<ListBox>(form, "listBoxInstalledCards").Items.Cast<string>().ToArray();
                Get<ListBox>(form, "listBoxInstalledCards").SelectedIndex = 1;
                Click(form, "buttonOK");
            });
            Assert.Equal(host.Device.InstalledCards, listed);
            Assert.Equal("4711-1-04-08-0002", dev.GetParameter("SerialNumber"));
            // Second run of the dialog on the same device: choosing a device index makes the
            // device anonymous and clears its serial.
            Run(() => Ext<MC4Device_Configuration>(dev).SetSerialNumberClick(new[] { dev }), form =>
            {
                Get<RadioButton>(form, "rbDeviceIndex").Checked = true;
                Get<NumericUpDown>(form, "numericUpDownDevIndex").Value = 5;
                Click(form, "buttonOK");
            });
            Assert.Equal(true, dev.GetParameter("Anonymous"));
            Assert.Equal(5u, dev.GetParameter("DeviceIndex"));
            Assert.Equal("", dev.GetParameter("SerialNumber"));
        }

        [Fact]
        public void J6_ManualSerialNumber()
        {
            Host host = new Host();
            host.Init();
            IMalNode dev = host.Dev(0);
            Run(() => Ext<MC4Device_Configuration>(dev).SetSerialNumberClick(new[] { dev }), form =>
            {
                // Only the last serial box is typed into; the expected serial differs from the one
                // asserted in the refusal test only in that segment.
                Get<RadioButton>(form, "rbManualSerial").Checked = true;
                Get<TextBox>(form, "textBoxSN5").Text = "0005";
                Click(form, "buttonOK");
            });
            // A manual serial turns Anonymous off and resets DeviceIndex to 0.
            Assert.Equal(false, dev.GetParameter("Anonymous"));
            Assert.Equal(0u, dev.GetParameter("DeviceIndex"));
            Assert.Equal("4711-1-04-08-0005", dev.GetParameter("SerialNumber"));
        }

        [Fact]
        public void J6_SetSerialNumberRefusesBeforeInitializationAndForTwoDevices()
        {
            Host host = new Host();
            MC4Device_Configuration ext = Ext<MC4Device_Configuration>(host.Dev(0));
            // Without Init the device is uninitialized, so the call shows only a message box,
            // whose text Run returns.
            Assert.Equal(new[] { Res("NotinitializesMSGBXText") }, Run(() => ext.SetSerialNumberClick(new[] { host.Dev(0) })));
            host.Device.Initialized = true;
            // Once initialized, two selected devices are refused with another message; the check
            // below shows neither refusal changed the serial.
            Assert.Equal(new[] { Res("MultipleDevicesSeletedError") }, Run(() => ext.SetSerialNumberClick(new[] { host.Dev(0), host.Dev(1) })));
            Assert.Equal("4711-1-04-08-0001", host.Dev(0).GetParameter("SerialNumber"));
        }

        [Fact]
        public void J7_DeviceCommands()
        {
            Host host = new Host();
            // Initialized is set on the device directly instead of running Init.
            host.Device.Initialized = true;
            IMalNode dev = host.Dev(0);
            MC4Device_Configuration ext = Ext<MC4Device_Configuration>(dev);
            Action commands = () =>
            {
                ext.functionResetIEPE(new[] { dev });
                ext.DFResponseClick(new MalParameterData { Name = "ADC1DFResponse", Value = 1 });
                ext.ADCHPFilterClick(new MalParameterData { Name = "AD1HPFilter", Value = 1 });
                ext.MonauralClick(new MalParameterData { Name = "Monaural", Value = 1 });
                ext.LoopBackClick(new MalParameterData { Name = "LoopBack", Value = 1 });
            };
            Assert.Empty(Run(commands));
            // After the device is made to refuse these five command values, each call shows one
            // message in call order; the last two share the MonauralClick text.
            host.Device.RefusedCommands.AddRange(new uint[] { 11, 12, 13, 14, 15 });
            Assert.Equal(new[] { Res("NoIEPEAvail"), Res("ADC1DFResponse"), Res("AD1HPFilter"), Res("MonauralClick"), Res("MonauralClick") }, Run(commands));
        }

        [Fact]
        public void J8_MasterSlave()
        {
            IMalNode dev = new Host().Dev(0);
            // The handler's return value is ignored; only the SlaveInfo text it leaves is checked,
            // for modes 2, 1 and 0 in turn.
            Edit(dev, "MasterSlaveChanged", "MasterSlaveMode", 2);
            Assert.Equal(Res("SlaveInfoTextSlave"), dev.GetParameter("SlaveInfo"));
            Edit(dev, "MasterSlaveChanged", "MasterSlaveMode", 1);
            Assert.Equal(Res("SlaveInfoTextMaster"), dev.GetParameter("SlaveInfo"));
            Edit(dev, "MasterSlaveChanged", "MasterSlaveMode", 0);
            Assert.Equal("", dev.GetParameter("SlaveInfo"));
        }

        [Fact]
        public void J9_DifferentialAD()
        {
            IMalNode dev = new Host().Dev(0);
            Edit(dev, "AD_DifferentialChanged", "AD_Differential", true);
            // Of the four detected AD packets, differential mode hides and deactivates the last
            // two.
            Assert.Equal(new[] { true, true, false, false }, Of(dev, "PacketAD").Select(n => n.Visible));
            Assert.Equal(new[] { true, true, false, false }, Of(dev, "PacketAD").Select(n => n.Active));
            Edit(dev, "AD_DifferentialChanged", "AD_Differential", false);
            Assert.All(Of(dev, "PacketAD"), n => Assert.True(n.Visible));
            // Switching back shows all four again but does not reactivate the last two.
            Assert.Equal(new[] { true, true, false, false }, Of(dev, "PacketAD").Select(n => n.Active));
        }
    }
}
