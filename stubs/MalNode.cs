// Stand-in for the host program (it can't be had here): an in-memory configuration tree. Nodes are
// built from the plug-in's node-type description (MAIv2MAL.xml), each with the extension class the
// description names, created by reflection from the plug-in assembly. Commands go to the
// configuration's Device stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;

namespace Stubs
{
    public class MalNode : IMalPacket, IMalSystem, IMalConfiguration
    {
        private readonly XElement description;
        private readonly List<MalNode> children = new List<MalNode>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private MalNode parent;

        private MalNode(XElement description, string typeName)
        {
            this.description = description;
            this.TypeName = typeName;
            this.Name = typeName;
            this.Active = true;
            this.Visible = true;
        }

        /// <summary>Creates the configuration root that the description names, answered by the given device.</summary>
        public static MalNode CreateConfiguration(string descriptionPath, Device device)
        {
            XElement description = XElement.Load(descriptionPath);
            MalNode root = Create(description, (string)description.Attribute("Configuration"), null);
            root.Device = device;
            root.Extension.InitAfterUserCreate();
            return root;
        }

        private static MalNode Create(XElement description, string typeName, MalNode parent)
        {
            XElement type = description.Elements("Type").Single(t => (string)t.Attribute("Name") == typeName);
            MalNode node = new MalNode(description, typeName);
            foreach (XElement parameter in type.Elements("Parameter"))
            {
                node.parameters[(string)parameter.Attribute("Name")] = (string)parameter.Attribute("Value");
            }
            string direction = (string)type.Attribute("DataDirection");
            if (direction != null)
            {
                node.DataDirection = (DataDirection)Enum.Parse(typeof(DataDirection), direction);
            }
            foreach (XElement child in type.Elements("Child"))
            {
                node.children.Add(Create(description, (string)child.Attribute("Type"), node));
            }
            string extension = (string)type.Attribute("Extension");
            if (extension != null)
            {
                node.Extension = (IMalNodeExtension)Activator.CreateInstance(Type.GetType(extension, true));
                node.Extension.MalNode = node;
            }
            node.parent = parent;
            return node;
        }

        public Device Device { get; private set; }

        /// <summary>Status errors and warnings by id.</summary>
        public SortedDictionary<ushort, string> Statuses { get; } = new SortedDictionary<ushort, string>();

        public List<string> Informations { get; } = new List<string>();

        public string Name { get; set; }
        public string Comment { get; set; }
        public string TypeName { get; private set; }
        public bool Active { get; set; }
        public bool Visible { get; set; }
        public double SampleRate { get; set; }
        public DataDirection DataDirection { get; set; }
        public bool Cyclic { get; set; }
        public IMalNodeExtension Extension { get; private set; }

        public IMalNode ParentMalNode
        {
            get { return this.parent; }
        }

        /// <summary>The ancestor-or-self whose parent is the configuration root.</summary>
        public IMalSystem MalSystem
        {
            get
            {
                MalNode node = this;
                while (node.parent != null && node.parent.parent != null)
                {
                    node = node.parent;
                }
                return node.parent == null ? null : node;
            }
        }

        public IMalConfiguration MalConfiguration
        {
            get
            {
                MalNode node = this;
                while (node.parent != null)
                {
                    node = node.parent;
                }
                return node;
            }
        }

        public List<IMalNode> ChildMalNodeList
        {
            get { return new List<IMalNode>(this.children); }
        }

        public List<IMalNodeExtension> ChildExtensionList
        {
            get { return this.children.Where(c => c.Extension != null).Select(c => c.Extension).ToList(); }
        }

        public object GetParameter(string name)
        {
            object value;
            this.parameters.TryGetValue(name, out value);
            return value;
        }

        public void SetParameter(string name, object value)
        {
            this.parameters[name] = value;
        }

        public List<string> GetParameterList()
        {
            return this.parameters.Keys.ToList();
        }

        public List<IMalNode> GetChildListOfType(string typeName, bool withDescendants)
        {
            List<IMalNode> list = new List<IMalNode>();
            foreach (MalNode child in this.children)
            {
                if (child.TypeName == typeName)
                {
                    list.Add(child);
                }
                if (withDescendants)
                {
                    list.AddRange(child.GetChildListOfType(typeName, true));
                }
            }
            return list;
        }

        /// <summary>
        /// The new node's InitAfterUserCreate runs before it joins this node's children, so its own
        /// default hardware number does not count as taken.
        /// </summary>
        public IMalNode AddComponent(string typeName)
        {
            MalNode node = Create(this.description, typeName, this);
            if (node.Extension != null)
            {
                node.Extension.InitAfterUserCreate();
            }
            this.children.Add(node);
            return node;
        }

        public void RemoveComponent(IMalNode node)
        {
            if (!this.children.Remove((MalNode)node))
            {
                this.children.ForEach(c => c.RemoveComponent(node));
            }
        }

        public void MoveComponent(IMalNode node, int index)
        {
            this.children.Remove((MalNode)node);
            this.children.Insert(index, (MalNode)node);
        }

        public void AddStatusError(ushort id, string text)
        {
            this.Statuses[id] = text;
        }

        public void AddStatusWarning(ushort id, string text)
        {
            this.Statuses[id] = text;
        }

        public void RemoveStatus(ushort id)
        {
            this.Statuses.Remove(id);
        }

        public void AddStatusInformation(string text)
        {
            this.Informations.Add(text);
        }

        public void ExecuteCommand(uint command, ushort size, byte[] data)
        {
            ((MalNode)this.MalConfiguration).Device.Execute(this, command, size, data);
        }
    }
}
