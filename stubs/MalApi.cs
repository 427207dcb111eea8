// Stand-in for the host program's plug-in API (the host and its API can't be had here):
// the interfaces and types the plug-in's `using` lines name, with only the members it calls.
using System.Collections.Generic;

namespace IPETRONIK.Shared.Types
{
    /// <summary>Direction of a channel; In and Out are the short names of input and output.</summary>
    public enum DataDirection
    {
        dataInput = 0,
        dataOutput = 1,
        dataInputOutput = 2,
        In = dataInput,
        Out = dataOutput,
    }
}

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
    using IPETRONIK.Shared.Types;

    /// <summary>A node of the host's configuration tree.</summary>
    public interface IMalNode
    {
        string Name { get; set; }
        string Comment { get; set; }
        string TypeName { get; }
        bool Active { get; set; }
        bool Visible { get; set; }
        double SampleRate { get; set; }
        IMalNodeExtension Extension { get; }
        IMalNode ParentMalNode { get; }
        IMalSystem MalSystem { get; }
        IMalConfiguration MalConfiguration { get; }
        List<IMalNode> ChildMalNodeList { get; }
        List<IMalNodeExtension> ChildExtensionList { get; }
        object GetParameter(string name);
        void SetParameter(string name, object value);
        List<string> GetParameterList();
        List<IMalNode> GetChildListOfType(string typeName, bool withDescendants);
        IMalNode AddComponent(string typeName);
        void RemoveComponent(IMalNode node);
        void MoveComponent(IMalNode node, int index);
        void AddStatusError(ushort id, string text);
        void AddStatusWarning(ushort id, string text);
        void RemoveStatus(ushort id);
        void AddStatusInformation(string text);
        void ExecuteCommand(uint command, ushort size, byte[] data);
    }

    /// <summary>A device node: a direct child of the configuration.</summary>
    public interface IMalSystem : IMalNode
    {
    }

    /// <summary>The root of the configuration tree.</summary>
    public interface IMalConfiguration : IMalNode
    {
    }

    public interface IMalChannel : IMalNode
    {
        DataDirection DataDirection { get; set; }
    }

    public interface IMalPacket : IMalChannel
    {
        bool Cyclic { get; set; }
    }

    /// <summary>A parameter change the host hands to a validator or change handler.</summary>
    public class MalParameterData
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The plug-in's class behind one node.</summary>
    public interface IMalNodeExtension
    {
        void InitAfterUserCreate();
        void InitAfterLoad();
        void CleanupBeforeUserDelete();
        IMalNode MalNode { get; set; }
    }

    /// <summary>The plug-in's class behind the configuration root, called around the host's hardware steps.</summary>
    public interface IMalConfigurationExtensionV2 : IMalNodeExtension
    {
        void PreDetectHardware();
        void PostDetectHardware();
        void PreInitHardware();
        void PostInitHardware();
        void PreResetHardware();
        void PostResetHardware();
        void PreSyncHardware();
        void PostSyncHardware();
        void PreStartAcquisition();
        void PostStartAcquisition();
        void PreStopAcquisition();
        void PostStopAcquisition();
        void PreExitConfiguration();
        void PostExitConfiguration();
    }
}
