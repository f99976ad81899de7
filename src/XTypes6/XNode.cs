/*
 * Wraps one node of an image, holding the node interface and the shared ImageInfo, and exposes its
 * properties, children, groups and relevance to a bound view through INotifyPropertyChanged. The
 * node's item type (an XRTYPEDNUM) is read once at construction. Selected, FoundCount and
 * ToXryRelevance raise PropertyChanged when set. The indexers, GetSortedPropertyList and the child
 * methods query the image again on each call and wrap every found node id in a new XNode sharing
 * the same ImageInfo. A missing node is handled differently by each method: some return empty,
 * zero or null, some throw, and others use the node directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using XryCore;
using XryCoreClr;
using XryCoreTypes;

namespace XTypes6
{
    public partial class XNode : INotifyPropertyChanged
    {
        public struct PropertyTriplet
        {
            public XPROPID propertyId;
            public NODEID groupId;
            public XRTYPEDNUM groupType;
        };
        /// <summary>
        /// Describes one block of a sorted property list: GetSortedPropertyList reads Property as
        /// the type to match and Count as how many slots the block takes.
        /// </summary>
        public class PropertyInfoTriplet
        {
            public XPROPTYPE Property;
            public uint Count;
            public uint FieldDescriptionIndex;
            public XPROPTYPE PropType
            {
                get { return Property; }
            }
        }
        public class GroupTypeCount
        {
            public XRTYPEDNUM groupType;
            public uint groupCount;
        }

        private readonly XryNodeIfcClr _node;
        private readonly ImageInfo _imgInfo;
        /// <summary>
        /// Stays XRTYPEDNUM_NONE unless the node carries an item-type property that can be read.
        /// </summary>
        XRTYPEDNUM _itemType = XRTypedNum.XRTYPEDNUM_NONE;
        int _selected;
        int _foundCount;

        public XNode()
        { }

        internal XNode(ImageInfo imgInfo, XryNodeIfcClr node)
        {
            _imgInfo = imgInfo;
            _node = node;

            _itemType = XRTypedNum.XRTYPEDNUM_NONE;

            // If the property is missing, or reading it does not return S_OK, the item type stays
            // NONE.
            var xpi = ((XryImageIfcClr_4_1)_imgInfo._image).GetProperty(node.GetId(), XPropType.XPROPTYPE_NODE_XRT);
            if (xpi == null) return;
            XRTYPEDNUM xrt = XRTypedNum.XRTYPEDNUM_NONE;

            if (XCoreWrapper.GetPropXRT(_imgInfo._image, xpi, ref xrt) == STATUS.S_OK)
                _itemType = xrt;
        }

        public XRTYPEDNUM ItemType
        {
            get { return _itemType; }
        }

        public XImage GetImage()
        {
            // Builds a new XImage over the same image and index; the returned object keeps no link
            // to this node.
            return new XImage(_imgInfo._image, _imgInfo._indexInFile);
        }

        public XProp this[uint type, int index]
        {
            get
            {
                List<XProp> properties;                
                GetProperties(out properties);
                // Returns the zero-based index-th property of the matching type, or null when
                // there are fewer. index drops by one per matching property: for index 1 and
                // matches A, B, C, A tests 1 == 0 and fails, B tests 0 == 0, so B is returned.
                return properties.Where(prop => (uint)prop.PropType == type).FirstOrDefault(prop => index-- == 0);                
            }
        }

        public XNode this[uint groupType, int index, bool group = true]
        {
            get
            {
                List<XNode> nodes;
                GetGroupNodes(out nodes, (XRTYPEDNUM)groupType, false);
                // Null entries are skipped before counting, so index counts only real nodes of
                // that group type, zero-based.
                return nodes.Where(node => node != null).FirstOrDefault(node => index-- == 0);
            }
        }
       
        public int Selected
        {
            get { return _selected; }
            set
            {
                // PropertyChanged is raised on every set, even when the value does not change.
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public int FoundCount
        {
            get { return _foundCount; }
            set
            {
                _foundCount = value;
                OnPropertyChanged("FoundCount");
            }
        }

        public void GetParents(ref List<NODEID> result)
        {
            // The caller's list is cleared, and the ref variable is then pointed at the list from
            // the image, so the original list object ends up empty.
            result.Clear();
            result = _imgInfo._image.GetParents(_node.GetId());
        }

        public virtual uint GetChildItemCount
        {
            get
            {
                return GetChildrenCount();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler tmp = PropertyChanged;
            if (tmp != null)
            {
                tmp(this, new PropertyChangedEventArgs(propName));
            }
        }



        public virtual string GetViewName()
        {
            return XryCore.XCoreWrapper.GetNodeName(GetId());
        }

        public virtual string GetViewDesc()
        {
            return XryCore.XCoreWrapper.GetViewDescription(GetId());
        }

        public virtual string GetPropDesc(XPROPTYPE xpt)
        {
            return XCoreWrapper.GetPropName(_imgInfo._image, xpt, GetId());
        }


        public void GetChildViewsOrdered(List<XNode> retChildren)
        {
            if ((_node == null) || (_imgInfo._image == null))
                throw new ApplicationException("Error in XNode::GetChildViewsOrdered(). Node or Image is null");
                
            // Children are appended in the library's order; retChildren is not cleared first,
            // unlike in GetChildViews.
            var allChildNodes = new List<NODEID>();
            ((XryImageIfcClr_6_3)_imgInfo._image).GetChildViewsOrdered(_node.GetId(), allChildNodes);
            foreach (NODEID childNode in allChildNodes)
            {
                retChildren.Add(new XNode(_imgInfo, ((XryImageIfcClr_4_1)_imgInfo._image).GetNode(childNode)));
            }
        }

        public void GetChildViews(List<XNode> retChildren)
        {
            if ((_node == null) || (_imgInfo._image == null))
                throw new ApplicationException("Error in XNode::GetChilViews(). Node or Image is null");

            // Earlier contents are discarded before the child views are added.
            retChildren.Clear();

            var allChildNodes = new List<NODEID>();
            ((XryImageIfcClr_6_0)_imgInfo._image).GetChildViews(_node.GetId(), allChildNodes);
            foreach (NODEID childNode in allChildNodes)
            {
                retChildren.Add(new XNode(_imgInfo, ((XryImageIfcClr_4_1)_imgInfo._image).GetNode(childNode)));
            }
        }
        void _listNodes(List<XNode> nodeList)
        {
            // Uses GetChildren, the node's full child list, rather than the view queries of the
            // two methods above.
            var allChildNodes = _imgInfo._image.GetChildren(_node.GetId());
            foreach (NODEID childNode in allChildNodes)
            {
                nodeList.Add(new XNode(_imgInfo, ((XryImageIfcClr_4_1)_imgInfo._image).GetNode(childNode)));
            }
        }

        public List<XNode> GetAllChildNodes()
        {
            var allChildNodes = new List<XNode>();
            // An instance without a node yields an empty list.
            if (_node != null)
            {
                _listNodes(allChildNodes);
            }
            return allChildNodes;
        }

        public virtual uint GetChildrenCount()
        {
            if (_node != null)
            {
                var children = _imgInfo._image.GetChildren(GetId());
                var groups = GetGroupNodes();

                // Group children are subtracted from all children: 5 children of which 2 are group
                // nodes give 3.
                return (uint)(children.Count - groups.Count);
            }
            else
                return 0;
        }
        public virtual NODEID GetId()
        {
            if (_node != null)
            {
                // An instance without a node reports XNODEID_NULL instead of throwing.
                return _node.GetId();
            }
            else
                return XNodeId.XNODEID_NULL;
        }

        public XProp CreateProperty(XPROPTYPE type)
        {            
            if (_node != null)
            {
                // The two creation methods differ only in the map id passed (default here, user
                // data in CreateUserDataProperty); both return null without a node.
                return _createProperty(type, MapId.MAPID_DEFAULT);
            }
            return null;
        }

        public XProp CreateUserDataProperty(XPROPTYPE type)
        {
            if (_node != null)
            {
                return _createProperty(type, MapId.MAPID_USERDATA);
            }
            return null;
        }

        public virtual void GetProperties(out List<XProp> properties)
        {
            GetProperties(out properties, XPropType.XPROPTYPE_NULL);
        }



        public List<XProp> GetSortedPropertyList(List<XNode.PropertyInfoTriplet> proplist)
        {
            // Builds exactly Count slots per proplist entry, in entry order. Each block holds the
            // first Count properties of that type in node order, followed by nulls when the node
            // has fewer.
            var result = new List<XProp>();
            List<XProp> properties;
            GetProperties(out properties);
            int i = 0;
            foreach (var localitem in proplist)
            {
                // For slot nrofcopies the query picks the (Count - nrofcopies)-th match and
                // inserts it at i - nrofcopies, which always equals the list length before this
                // entry, so the picks reverse into node order. For example, with Count 3 and
                // matches A, B: slot 0 finds none and appends null, slot 1 inserts B, and slot 2
                // inserts A, giving A, B, null.
                for (uint nrofcopies = 0; (nrofcopies < localitem.Count); nrofcopies++)
                {
                    var thisIndex = nrofcopies;
                    bool foundMatch = false;
                    foreach (var prop in properties.Where(prop => prop.PropType == localitem.Property).
                                    Where(prop => (++thisIndex == localitem.Count)))
                    {
                        result.Insert(i - (int)nrofcopies, prop);
                        foundMatch = true;
                        break;
                    }
                    if (!foundMatch) result.Add(null);
                    i++;
                }
            }
            return result;
        }



        public XNode CreateAttachment()
        {
            // The new node is created under this node's id, which is XNODEID_NULL if this instance
            // has no node, and is wrapped with the same image info.
            var n = _imgInfo._image.CreateAttachmentNode(GetId());
            return (new XNode(_imgInfo, n));
        }

        public XNode CreateGroup(XRTYPEDNUM groupType)
        {
            var n = _imgInfo._image.CreateGroupNode(GetId(), groupType);
            return (new XNode(_imgInfo, n));
        }
        public XNode CreateItem()
        {
            var n = _imgInfo._image.CreateItemNode(GetId());
            return (new XNode(_imgInfo, n));
        }
        public int ToXryRelevance
        {
            get
            {
                // An exception from the lookup and a missing property both read as relevance 0.
                XProp prop;
                try
                {
                    prop = GetProperty(XPropType.XPROPTYPE_NODE_RELEVANCE);
                }
                catch
                {
                    return 0;
                }
                if (prop == null) return 0;
                return prop.ToXrtyRelevance;
            }
            set
            {
                // Lookup failures are swallowed; a missing property is created, and if creation
                // throws only a trace line is written. The value is written only when it differs,
                // and PropertyChanged is raised in every case, even when no property could be
                // obtained.
                XProp prop = null;

                try
                {
                    prop = GetProperty(XPropType.XPROPTYPE_NODE_RELEVANCE);
                }
                catch { }

                if (prop == null)
                    try
                    {
                        prop = CreateProperty(XPropType.XPROPTYPE_NODE_RELEVANCE);
                    }
                    catch { System.Diagnostics.Trace.WriteLine("Exception in XryNodeView_Commans::ChangeRelevanceProperty()"); }
                if (prop != null)
                {
                    int oldVal = prop.ToXrtyRelevance;
                    if (value != oldVal)
                        prop.ToXrtyRelevance = value;
                }
                OnPropertyChanged("ToXryRelevance");
            }
        }

    }
}
