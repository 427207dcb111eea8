// Stand-in for the measurement hardware (it can't be had here): it knows the installed cards,
// whether the host has initialized it, and one DIO direction and the IEPE settings sent per node,
// and answers the plug-in's commands by writing into the command's buffer, never past its end.
using System;
using System.Collections.Generic;
using System.Text;
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace Stubs
{
    public class Device
    {
        public List<string> InstalledCards { get; } = new List<string>();

        /// <summary>False until the host has initialized the hardware.</summary>
        public bool Initialized { get; set; }

        /// <summary>Commands 11 to 15 that the device refuses (answers 0 to) instead of doing them.</summary>
        public List<uint> RefusedCommands { get; } = new List<uint>();

        private readonly Dictionary<IMalNode, byte> directions = new Dictionary<IMalNode, byte>();

        /// <summary>The IEPE command's bytes (mode, gain) each node was last sent.</summary>
        public Dictionary<IMalNode, byte[]> IEPESettings { get; } = new Dictionary<IMalNode, byte[]>();

        public void Execute(IMalNode node, uint command, ushort size, byte[] data)
        {
            switch (command)
            {
                case 0x22: // MAI2MALHelper's "is initialized" command
                    data[0] = (byte)(this.Initialized ? 1 : 0);
                    return;
                case 0x23: // MAI2MALHelper's "installed cards" command
                    byte[] reply = Encoding.ASCII.GetBytes(string.Join(";", this.InstalledCards) + "\0");
                    Array.Copy(reply, data, Math.Min(reply.Length, data.Length));
                    return;
                case 0:
                    Array.Clear(data, 0, data.Length);
                    return;
            }
            if (!this.Initialized)
            {
                data[0] = 0xFF;
                return;
            }
            switch (command)
            {
                case 0x1f: // Packet_DIO_Configuration.switchDirection: the new direction
                    this.directions[node] = data[0];
                    break;
                case 0x20: // MAIDIConfiguration.diconfDINGetDIOChannelModulesDirections
                    byte direction;
                    this.directions.TryGetValue(node, out direction);
                    data[0] = direction;
                    break;
                case 11: // MC4Device_Configuration.functionResetIEPE
                case 12: // DFResponseClick
                case 13: // MonauralClick
                case 14: // LoopBackClick
                case 15: // ADCHPFilterClick
                    data[0] = (byte)(this.RefusedCommands.Contains(command) ? 0 : 1);
                    break;
                case 0x21: // SmartMAI.MeasurementDevice.Command.CmdIEPECurrent
                    this.IEPESettings[node] = (byte[])data.Clone();
                    data[0] = 0;
                    break;
            }
        }
    }
}
