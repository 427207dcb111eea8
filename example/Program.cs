using System;
using System.IO;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using Stubs;

namespace Example
{
    /// <summary>
    /// Does the host's part around the plug-in: builds a configuration from its description, runs
    /// the hardware steps and prints the tree.
    /// </summary>
    public static class Program
    {
        /// <summary>A configuration with a device for each of two installed cards, and one configured device whose card is not installed.</summary>
        public static MalNode CreateConfiguration(Device device)
        {
            MalNode configuration = MalNode.CreateConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MAIv2MAL.xml"), device);
            device.InstalledCards.Add("4711-1-04-08-0001");
            device.InstalledCards.Add("4711-1-04-08-0002");
            AddDevice(configuration, "4711-1-04-08-0001", 1);
            AddDevice(configuration, "4711-1-04-08-0002", 2);
            AddDevice(configuration, "4711-1-04-08-0099", 3);
            return configuration;
        }

        /// <summary>Adds a device as detection does, with the serial, counts and presets of its card.</summary>
        public static void AddDevice(IMalNode configuration, string serial, int deviceHandle)
        {
            IMalNode device = configuration.AddComponent("MC4Device");
            device.SetParameter("SerialNumber", serial);
            device.SetParameter("ADChannelCount", 4);
            device.SetParameter("CTChannelCount", 3);
            device.SetParameter("DAChannelCount", 2);
            device.SetParameter("TTLChannelCount", 4);
            device.SetParameter("PWMChannelCount", 2);
            device.SetParameter("CounterChannelTypePreset", "04;01;08");
            device.SetParameter("DIOChannelDirectionPreset", "iooi");
            device.SetParameter("MAIDeviceType", 1);
            device.SetParameter("DeviceHandle", deviceHandle);
        }

        /// <summary>Initializes the hardware: a device whose card is not installed fails with DeviceNotFound.</summary>
        public static void InitHardware(MalNode configuration, Device device)
        {
            device.Initialized = true;
            foreach (IMalNode node in configuration.ChildMalNodeList)
            {
                bool installed = device.InstalledCards.Contains(Convert.ToString(node.GetParameter("SerialNumber")));
                node.SetParameter("InitSuccess", installed);
                node.SetParameter("InitError", installed ? "" : "DeviceNotFound");
            }
        }

        [STAThread]
        public static void Main()
        {
            Device device = new Device();
            MalNode configuration = CreateConfiguration(device);
            IMalConfigurationExtensionV2 extension = (IMalConfigurationExtensionV2)configuration.Extension;
            extension.PreDetectHardware();
            extension.PostDetectHardware();
            extension.PreInitHardware();
            InitHardware(configuration, device);
            extension.PostInitHardware();
            extension.PreSyncHardware();
            extension.PostSyncHardware();
            Print(configuration, "");
        }

        private static void Print(MalNode node, string indent)
        {
            object number = node.GetParameter("HardwareChannelNumber");
            Console.WriteLine("{0}{1} \"{2}\"{3}", indent, node.TypeName, node.Name, number == null ? "" : " HardwareChannelNumber " + number);
            foreach (var status in node.Statuses)
            {
                Console.WriteLine("{0}  status {1}: {2}", indent, status.Key, status.Value);
            }
            foreach (IMalNode child in node.ChildMalNodeList)
            {
                Print((MalNode)child, indent + "  ");
            }
        }
    }
}
