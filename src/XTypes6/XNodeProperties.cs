using System.Collections.Generic;
using System.Linq;
using XryCore;
using XryCoreClr;
using XryCoreTypes;

namespace XTypes6
{
    public partial class XNode
    {
        /// <summary>
        /// All of the node's properties for XPROPTYPE_NULL, else those of the type, in their
        /// stored order and each on the node's image.
        /// </summary>
        public void GetProperties(out List<XProp> properties, XPROPTYPE type)
        {
            properties = _imgInfo._image.GetProperties(GetId())
                .Where(prop => type == XPropType.XPROPTYPE_NULL || prop.GetType() == type)
                .Select(prop => new XProp(_imgInfo._image, prop)).ToList();
        }

        /// <summary>
        /// Returns the first property of the type, or null when the node has none.
        /// </summary>
        public XProp GetProperty(XPROPTYPE type)
        {
            var prop = ((XryImageIfcClr_4_1)_imgInfo._image).GetProperty(GetId(), type);
            return prop == null ? null : new XProp(_imgInfo._image, prop);
        }

        /// <summary>
        /// The child group nodes of the type, or of any type for XRTYPEDNUM_NONE. With recursive
        /// set, the groups inside each group follow it.
        /// </summary>
        public void GetGroupNodes(out List<XNode> nodes, XRTYPEDNUM groupType, bool recursive)
        {
            nodes = new List<XNode>();
            foreach (XNode child in GetAllChildNodes().Where(child => XCoreWrapper.GetXrtClass(child.ItemType) == XRTCLASS.XRTC_GROUP))
            {
                if (groupType == XRTypedNum.XRTYPEDNUM_NONE || child.ItemType == groupType)
                    nodes.Add(child);
                if (recursive)
                {
                    child.GetGroupNodes(out List<XNode> inner, groupType, true);
                    nodes.AddRange(inner);
                }
            }
        }

        public List<XNode> GetGroupNodes()
        {
            GetGroupNodes(out List<XNode> nodes, XRTypedNum.XRTYPEDNUM_NONE, false);
            return nodes;
        }

        XProp _createProperty(XPROPTYPE type, MapId mapId)
        {
            return new XProp(_imgInfo._image, _imgInfo._image.CreateProperty(GetId(), type, mapId));
        }
    }
}
