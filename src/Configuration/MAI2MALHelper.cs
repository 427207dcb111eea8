namespace MAIv2MAL.Configuration
{
	using IPETRONIK.IPEmotion.Acquisition.MalApi;
	using MAIv2MAL.Configuration.resource;
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// Shared helpers of the extensions: resource texts, hardware channel numbering, device
	/// commands and the per-type device facts.
	/// </summary>
	public static class MAI2MALHelper
	{
		/// <summary>Answers 1 when the hardware is initialized, 0 otherwise.</summary>
		private const uint CmdIsInitialized = 0x22;
		/// <summary>Takes a ';'-terminated address list and answers the installed serials, ';'-separated and 0-terminated.</summary>
		private const uint CmdGetInstalledCards = 0x23;

		/// <summary>Default sample rates in Hz of the known device types.</summary>
		private static readonly Dictionary<string, double> DefaultSampleRates = new Dictionary<string, double>
		{
			{ "MC4Device", 1000 }, { "MC4Custom", 1000 }, { "MCEfficient", 100 }, { "MCButton", 100 }, { "MCP", 100 }
		};

		public static string GetResString(string name)
		{
			return ResourceTexts.ResourceManager.GetString(name, ResourceTexts.Culture);
		}

		public static uint GetNextFreeHWChannelNumber(IMalNode system, string type, bool withDescendants)
		{
			return GetNextFreeHWChannelNumber(system, new string[] { type }, withDescendants);
		}

		public static uint GetNextFreeHWChannelNumber(IMalNode system, string type1, string type2, string type3, bool withDescendants)
		{
			return GetNextFreeHWChannelNumber(system, new string[] { type1, type2, type3 }, withDescendants);
		}

		/// <summary>The lowest number from 0 that no packet of the given types holds.</summary>
		private static uint GetNextFreeHWChannelNumber(IMalNode system, string[] types, bool withDescendants)
		{
			List<uint> used = new List<uint>();
			foreach (string type in types)
			{
				foreach (IMalNode node in system.GetChildListOfType(type, withDescendants))
				{
					used.Add(Convert.ToUInt32(node.GetParameter("HardwareChannelNumber")));
				}
			}
			uint number = 0;
			while (used.Contains(number))
			{
				number++;
			}
			return number;
		}

		public static string[] GetInstalledCards(IMalNode node, string addresses)
		{
			byte[] buffer = new byte[1024];
			Encoding.ASCII.GetBytes(addresses, 0, addresses.Length, buffer, 0);
			node.ExecuteCommand(CmdGetInstalledCards, (ushort)buffer.Length, buffer);
			string reply = Encoding.ASCII.GetString(buffer);
			return reply.Split('\0')[0].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>The device's reply: 0 while the system is not initialized.</summary>
		public static byte ExecuteIsInitialized(IMalNode system)
		{
			byte[] buffer = new byte[1];
			system.ExecuteCommand(CmdIsInitialized, 1, buffer);
			return buffer[0];
		}

		public static bool IsInititalized(IMalNode node)
		{
			return ExecuteIsInitialized(node.MalSystem) != 0;
		}

		/// <summary>
		/// 0: the type has no counter controller; -1: the MC4, where MAIDeviceType decides; 1: the
		/// types that always get one.
		/// </summary>
		public static int HasExtraCTController(string typeName)
		{
			switch (typeName)
			{
				case "MC4Device":
				case "MC4Custom":
					return -1;
				case "MCEfficient":
				case "MCButton":
				case "MCP":
					return 1;
				default:
					return 0;
			}
		}

		public static bool TryGetDefaultSampleRate(out double rate, string typeName)
		{
			return DefaultSampleRates.TryGetValue(typeName, out rate);
		}

		/// <summary>A native error text that names a resource becomes that resource's text; any other text stays.</summary>
		public static string NativeErrorTextToManagedErrorText(string text)
		{
			return GetResString(text) ?? text;
		}
	}
}
