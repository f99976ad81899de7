// Stand-in for the core library, which can't be had: one device image, a tree of nodes (views,
// items, groups, attachments and tags) that hold properties. A node lists the tags that hold it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using XryCoreClr;
using XryCoreTypes;

namespace XryCore
{
    public class XryImageWrapper : XryImageIfcClr_6_15
    {
        const string View = "view";
        const string Group = "group";

        sealed class Node : XryNodeIfcClr
        {
            public NODEID Id;
            public string Kind;
            public Node Parent;
            public readonly List<Node> Children = new List<Node>();
            public readonly List<NODEID> Tags = new List<NODEID>();
            public readonly List<XryPropWrapper> Props = new List<XryPropWrapper>();

            public NODEID GetId()
            {
                return Id;
            }

            public IEnumerable<Node> Subtree()
            {
                return new[] { this }.Concat(Children.SelectMany(child => child.Subtree()));
            }
        }

        Guid _guid;
        readonly List<Node> _top = new List<Node>();

        public static XryImageWrapper op_Implicit(XryImageIfcClr_4_1 image)
        {
            return (XryImageWrapper)image;
        }

        IEnumerable<Node> All()
        {
            return _top.SelectMany(node => node.Subtree());
        }

        IEnumerable<XryPropWrapper> AllProps()
        {
            return All().SelectMany(node => node.Props);
        }

        Node Find(NODEID id)
        {
            return All().FirstOrDefault(node => node.Id == id);
        }

        Node Get(NODEID id)
        {
            return Find(id) ?? throw new ArgumentException("The image has no node " + (uint)id);
        }

        Node Add(NODEID parent, string kind)
        {
            var node = new Node { Id = (NODEID)(All().Select(n => (uint)n.Id).DefaultIfEmpty().Max() + 1), Kind = kind, Parent = Get(parent) };
            node.Parent.Children.Add(node);
            return node;
        }

        public Guid GetGuid()
        {
            return _guid;
        }

        public XryNodeIfcClr AcquirePredefNode(NODEID id)
        {
            Node node = Find(id);
            return node != null && node.Kind == View ? node : null;
        }

        public XryNodeIfcClr GetNode(NODEID id)
        {
            return Find(id);
        }

        public ulong GetNodeCount()
        {
            return (ulong)All().Count();
        }

        public XryPropWrapper GetProperty(NODEID node, XPROPTYPE type)
        {
            return Get(node).Props.FirstOrDefault(prop => prop.GetType() == type);
        }

        public List<XryPropWrapper> GetProperties(NODEID node)
        {
            return Get(node).Props.ToList();
        }

        public XryPropWrapper CreateProperty(NODEID node, XPROPTYPE type, MapId map)
        {
            var prop = new XryPropWrapper((XPROPID)(AllProps().Select(p => (uint)p.GetId()).DefaultIfEmpty().Max() + 1), type, map);
            Get(node).Props.Add(prop);
            return prop;
        }

        public void GetChildViews(NODEID node, List<NODEID> result)
        {
            result.AddRange(Get(node).Children.Where(child => child.Kind == View).Select(child => child.Id));
        }

        public void GetChildViewsOrdered(NODEID node, List<NODEID> result)
        {
            result.AddRange(Get(node).Children.Where(child => child.Kind == View).OrderBy(child => XCoreWrapper.ViewOrder(child.Id)).Select(child => child.Id));
        }

        /// <summary>
        /// The structural children, then the items that the node holds as a tag.
        /// </summary>
        public List<NODEID> GetChildren(NODEID node)
        {
            return Get(node).Children.Concat(All().Where(item => item.Tags.Contains(node))).Select(child => child.Id).ToList();
        }

        /// <summary>
        /// The structural parent, then the tags that hold the node.
        /// </summary>
        public List<NODEID> GetParents(NODEID node)
        {
            Node found = Get(node);
            var parents = new List<NODEID>();
            if (found.Parent != null)
                parents.Add(found.Parent.Id);
            parents.AddRange(found.Tags);
            return parents;
        }

        public XryNodeIfcClr CreateItemNode(NODEID parent)
        {
            return Add(parent, "item");
        }

        public XryNodeIfcClr CreateGroupNode(NODEID parent, XRTYPEDNUM groupType)
        {
            Node group = Add(parent, Group);
            CreateProperty(group.Id, XPROPTYPE.XPROPTYPE_NODE_XRT, MapId.MAPID_DEFAULT).SetTypedNum(groupType);
            return group;
        }

        public XryNodeIfcClr CreateAttachmentNode(NODEID parent)
        {
            return Add(parent, "attachment");
        }

        /// <summary>
        /// Removes the node with its subtree; no node stays tagged with any of them.
        /// </summary>
        public bool DeleteNode(NODEID id)
        {
            Node node = Find(id);
            if (node == null)
                return false;
            (node.Parent?.Children ?? _top).Remove(node);
            var gone = node.Subtree().Select(n => n.Id).ToList();
            foreach (Node other in All())
                other.Tags.RemoveAll(gone.Contains);
            return true;
        }

        public bool DeleteProperty(XPROPID id)
        {
            return All().Any(node => node.Props.RemoveAll(prop => prop.GetId() == id) > 0);
        }

        public void GetPropertiesOfClass(XPROPCLASS cls, List<XPROPID> result)
        {
            result.AddRange(AllProps().Where(prop => XCoreWrapper.GetPropertyClass(prop.GetType()) == cls).Select(prop => prop.GetId()));
        }

        public void GetPropertiesOfType(XPROPTYPE type, List<XPROPID> result)
        {
            result.AddRange(AllProps().Where(prop => prop.GetType() == type).Select(prop => prop.GetId()));
        }

        /// <summary>
        /// The node that holds the property, or for a property in a group the nearest ancestor
        /// that isn't a group.
        /// </summary>
        public NODEID GetImpliedOwner(XPROPID id)
        {
            Node owner = All().FirstOrDefault(node => node.Props.Any(prop => prop.GetId() == id));
            while (owner != null && owner.Kind == Group)
                owner = owner.Parent;
            return owner?.Id ?? XNodeId.XNODEID_NULL;
        }

        /// <summary>
        /// A new tag node under the tags view.
        /// </summary>
        public NODEID CreateTag(UserCollectionDescClr desc)
        {
            Node tag = Add(XNodeId.XNODEID_TAGS, "tag");
            EditTag(tag.Id, desc);
            return tag.Id;
        }

        public void EditTag(NODEID tag, UserCollectionDescClr desc)
        {
            TagProperty(tag, XPROPTYPE.XPROPTYPE_TAG_TITLE).SetString(desc.Title);
            TagProperty(tag, XPROPTYPE.XPROPTYPE_TAG_COLOR).Set(XRFORMAT.uint32, desc.Argb);
            TagProperty(tag, XPROPTYPE.XPROPTYPE_TAG_ICON).SetData(desc.Format, desc.Icon);
        }

        XryPropWrapper TagProperty(NODEID tag, XPROPTYPE type)
        {
            return GetProperty(tag, type) ?? CreateProperty(tag, type, MapId.MAPID_DEFAULT);
        }

        public void ClearTag(NODEID tag)
        {
            foreach (Node node in All())
                node.Tags.Remove(tag);
        }

        public void DeleteTag(NODEID tag)
        {
            DeleteNode(tag);
        }

        public void TagItem(NODEID node, NODEID tag)
        {
            Node item = Get(node);
            if (!item.Tags.Contains(tag))
                item.Tags.Add(tag);
        }

        public void UntagItem(NODEID node, NODEID tag)
        {
            Get(node).Tags.Remove(tag);
        }

        internal static XryImageWrapper FromXml(XElement element)
        {
            var image = new XryImageWrapper { _guid = Guid.Parse((string)element.Attribute("guid")) };
            image._top.AddRange(element.Elements().Select(child => ReadNode(child, null)));
            return image;
        }

        static Node ReadNode(XElement element, Node parent)
        {
            var node = new Node { Id = (NODEID)(uint)element.Attribute("id"), Kind = element.Name.LocalName, Parent = parent };
            string tags = (string)element.Attribute("tags");
            if (tags != null)
                node.Tags.AddRange(tags.Split(' ').Select(tag => (NODEID)uint.Parse(tag)));
            foreach (XElement child in element.Elements())
            {
                if (child.Name == "prop")
                    node.Props.Add(XryPropWrapper.FromXml(child));
                else
                    node.Children.Add(ReadNode(child, node));
            }
            return node;
        }

        internal XElement ToXml()
        {
            return new XElement("image", new XAttribute("guid", _guid), _top.Select(WriteNode));
        }

        static XElement WriteNode(Node node)
        {
            return new XElement(node.Kind, new XAttribute("id", (uint)node.Id),
                node.Tags.Count > 0 ? new XAttribute("tags", string.Join(" ", node.Tags.Select(tag => (uint)tag))) : null,
                node.Props.Select(prop => prop.ToXml()), node.Children.Select(WriteNode));
        }
    }
}
