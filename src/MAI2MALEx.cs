/*
 * Provides extensions for configuration nodes; each reads its node through this.malNode, so
 * MalNode must be set before any other member is used. ModulePIDEx names the PID packets under its
 * node after an AD channel number and stores that number. Packet_DIO_Configuration and
 * Packet_DA_Configuration give a newly created packet the next free hardware channel number and a
 * matching name. They also check a proposed number against channel counts and direction presets
 * read from the owning system node. switchDirection sends a direction command for each packet and
 * then has the system's MC4Device_Configuration extension refresh its directions.
 */
namespace MAIv2MAL
{
	using IPETRONIK.IPEmotion.Acquisition.MalApi;
	using IPETRONIK.Shared.Types;
	using MAIv2MAL.Configuration;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;

	public class ModulePIDEx : IMalNodeExtension
	{
		private IMalNode malNode;

		/// <summary>
		/// Renames each child packet of the four PID types that the node returns, using resource
		/// format strings filled with the channel number. It then stores the number in "ADChannel",
		/// which HasADChannel compares against.
		/// </summary>
		public void SetPacketNames(uint AIADHWCNr)
		{
			foreach (IMalNode node in this.malNode.GetChildListOfType("PacketPID_P", false))
			{
				node.Name = string.Format(MAI2MALHelper.GetResString("PID_P_Name"), AIADHWCNr.ToString());
				node.Comment = string.Format(MAI2MALHelper.GetResString("PID_P_Comment"), AIADHWCNr.ToString());
			}
			foreach (IMalNode node in this.malNode.GetChildListOfType("PacketPID_I", false))
			{
				node.Name = string.Format(MAI2MALHelper.GetResString("PID_I_Name"), AIADHWCNr.ToString());
				node.Comment = string.Format(MAI2MALHelper.GetResString("PID_I_Comment"), AIADHWCNr.ToString());
			}
			foreach (IMalNode node in this.malNode.GetChildListOfType("PacketPID_D", false))
			{
				node.Name = string.Format(MAI2MALHelper.GetResString("PID_D_Name"), AIADHWCNr.ToString());
				node.Comment = string.Format(MAI2MALHelper.GetResString("PID_D_Comment"), AIADHWCNr.ToString());
			}
			foreach (IMalNode node in this.malNode.GetChildListOfType("PacketPID_Soll", false))
			{
				node.Name = string.Format(MAI2MALHelper.GetResString("PID_SOLL_Name"), AIADHWCNr.ToString());
				node.Comment = string.Format(MAI2MALHelper.GetResString("PID_SOLL_Comment"), AIADHWCNr.ToString());
			}
			this.malNode.SetParameter("ADChannel", AIADHWCNr);
		}

		public bool HasADChannel(uint AIADHWCNr)
		{
			if (AIADHWCNr == Convert.ToUInt32(this.malNode.GetParameter("ADChannel")))
			{
				return true;
			}
			return false;
		}

		public void InitAfterUserCreate()
		{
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
	}
	public class Packet_DIO_Configuration : IMalNodeExtension
	{
		private IMalNode malNode;
		private bool innternalUpdate;

		public void InitAfterUserCreate()
		{
			// The free number is searched across the DIO, DIN and DOUT packet types together. The
			// name prefix follows the packet's direction, and input-output packets get the DIO
			// prefix.
			uint freeHWChannelNumber = MAI2MALHelper.GetNextFreeHWChannelNumber(this.malNode.MalSystem, "PacketDIO", "PacketDIN", "PacketDOUT", true);
			this.malNode.SetParameter("HardwareChannelNumber", freeHWChannelNumber);
			if ((this.malNode as IMalPacket).DataDirection == DataDirection.dataInput)
			{
				this.malNode.Name = MAI2MALHelper.GetResString("PacketDINName") + freeHWChannelNumber.ToString();
			}
			if ((this.malNode as IMalPacket).DataDirection == DataDirection.dataOutput)
			{
				this.malNode.Name = MAI2MALHelper.GetResString("PacketDOUTName") + freeHWChannelNumber.ToString();
			}
			if ((this.malNode as IMalPacket).DataDirection == DataDirection.dataInputOutput)
			{
				this.malNode.Name = MAI2MALHelper.GetResString("PacketDIOName") + freeHWChannelNumber.ToString();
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

		public void DirectionNotification(object newValue)
		{
			if (!this.innternalUpdate)
			{
				newValue.ToString();
			}
		}

		public void TypeNotification(object newValue)
		{
		}

		public string ValidateExHardwareChannelNumber(MalParameterData newData)
		{
			// Validation happens only while the system's DeviceHandle is at most 0x4e1f; any other
			// handle accepts every number.
			if (Convert.ToUInt32(this.malNode.MalSystem.GetParameter("DeviceHandle")) <= 0x4e1f)
			{
				uint ttlChannelCount = Convert.ToUInt32(this.malNode.MalSystem.GetParameter("TTLChannelCount"));
				uint channelNr = Convert.ToUInt32(newData.Value);
				// A number above TTLChannelCount is rejected, and a number equal to it passes.
				// With a count of 8, channel 9 fails and channel 8 passes.
				if (ttlChannelCount < channelNr)
				{
					return string.Format(MAI2MALHelper.GetResString("DIOChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
				}
				// The preset holds one character per channel, indexed by channel number. An 'o'
				// rejects an input packet and an 'i' rejects an output packet. With "iio", a
				// PacketDIN on channel 2 is rejected, and channels past the string's end skip this
				// check.
				string dioDirections = Convert.ToString(this.malNode.MalSystem.GetParameter("DIOChannelDirectionPreset"));
				if (dioDirections.Length > channelNr)
				{
					if ((malNode.TypeName == "PacketDIN") && (dioDirections[(int)channelNr] == 'o'))
					{
						return string.Format(MAI2MALHelper.GetResString("DIODirectionNotAvaliable"), Convert.ToUInt32(newData.Value));
					}
					if ((malNode.TypeName == "PacketDOUT") && (dioDirections[(int)channelNr] == 'i'))
					{
						return string.Format(MAI2MALHelper.GetResString("DIODirectionNotAvaliable"), Convert.ToUInt32(newData.Value));
					}
				}
			}
			// An empty string means the number is accepted.
			return string.Empty;
		}

		public void switchDirection(IList valueList)
		{
			foreach (IMalNode node in valueList)
			{
				IMalPacket packet = node as IMalPacket;
				// The direction byte is 0 for output packets and 1 otherwise, and it is sent as
				// command 0x1f. The same array is read after the call, and 0xff there shows a
				// message and stops the loop for any remaining nodes.
				byte direction = 0;
				if (packet.DataDirection != DataDirection.dataOutput)
				{
					direction = 1;
				}
				byte[] parameters = new byte[] { direction };
				node.ExecuteCommand(0x1f, 1, parameters);
				if (parameters[0] == 0xff)
				{
					MessageBox.Show(MAI2MALHelper.GetResString("NotinitializesMSGBXText"),MAI2MALHelper.GetResString("NotinitializesMSGBXCaption"));
					return;
				}
				(node.MalSystem.Extension as MC4Device_Configuration).UpdateDIOChannelDirections();
			}
		}
	}
	public class Packet_DA_Configuration : IMalNodeExtension
	{
		private IMalNode malNode;

		public void InitAfterUserCreate()
		{
			// The free number is searched among PacketDA packets only, and the name is the
			// resource prefix followed by that number.
			uint freeHWChannelNumber = MAI2MALHelper.GetNextFreeHWChannelNumber(this.malNode.MalSystem, "PacketDA", true);
			this.malNode.SetParameter("HardwareChannelNumber", freeHWChannelNumber);
			this.malNode.Name = MAI2MALHelper.GetResString("PacketDAName") + freeHWChannelNumber.ToString();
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

		public string ValidateExHardwareChannelNumber(MalParameterData newData)
		{
			// Under the same DeviceHandle gate, a number above DAChannelCount is rejected.
			if (Convert.ToUInt32(this.malNode.MalSystem.GetParameter("DeviceHandle")) <= 0x4e1f)
			{
				uint daChannelCount = Convert.ToUInt32(this.malNode.MalSystem.GetParameter("DAChannelCount"));
				if (daChannelCount < Convert.ToUInt32(newData.Value))
				{
					return string.Format(MAI2MALHelper.GetResString("DAChannelNotAvaliable"), Convert.ToUInt32(newData.Value));
				}
			}
			return string.Empty;
		}
	}
}
