/*
 * Wraps one image of an opened file, held in an ImageInfo together with its index in the file, and
 * exposes node, property and tag operations on it. Most operations cast the image wrapper to the
 * versioned interface that declares them and call it directly: 4_1 for node lookup, 5_3 for the
 * GUID, and 6_14 or 6_15 for counting, deletion, property queries and tags. Nodes that are found
 * come back as XNode objects sharing the same ImageInfo, so they can reach the image again.
 * AcquirePredefNode (and through it ToString), GetNodeById, DeleteNode and DeleteProperty check
 * for a missing image; the other members use the image without that check.
 */
using System;
using System.Collections.Generic;
using XryCoreClr;
using XryCore;
using System.Windows.Media;
using XryCoreTypes;
using System.Windows;

namespace XTypes6
{
    public class XImage
    {
        readonly ImageInfo _imgInfo;

        /// <summary>
        /// Leaves the image unset, so the lookup methods that check for it return null and the
        /// delete methods return false.
        /// </summary>
        public XImage()
        { }

        /// <summary>
        /// Called by XFile.GetImage and XNode.GetImage with the image wrapper and its position in
        /// the file.
        /// </summary>
        internal XImage(XryImageWrapper im, uint imgnrInFile)
        {
            _imgInfo._image = im;
            _imgInfo._indexInFile = imgnrInFile;
        }

        internal ImageInfo GetImageInfo()
        {
            return _imgInfo;
        }

        public XryImageWrapper TheImageWrapper
        {
            get { return _imgInfo._image; }
        }

        public UInt32 IndexInFile
        {
            get { return _imgInfo._indexInFile; }
        }

        public virtual Guid GetGuid()
        {
            return ((XryImageIfcClr_5_3)_imgInfo._image).GetGuid();
        }

        public override string ToString()
        {
            // The default object text is kept when there is no device-information node or that
            // node has no product-name property.
            var str = base.ToString();
            var deviceNode = AcquirePredefNode(XNodeId.XNODEID_DEVICE_INFORMATION);
            if (deviceNode != null)
            {
                var prop = deviceNode.GetProperty(XPropType.XPROPTYPE_DEVICE_PRODUCT_NAME);
                if (prop != null)
                    str = prop.ToString();
            }
            return str;
        }

        /// <summary>
        /// Prefers the product name and falls back to the node comment; returns an empty string if
        /// neither exists, or when there is no device-information node. Unlike AcquirePredefNode,
        /// this does not check for a missing image before using it.
        /// </summary>
        public string GetImageType()
        {
            string imgname = string.Empty;
            var p = ((XryImageIfcClr_4_1)_imgInfo._image).AcquirePredefNode(XNodeId.XNODEID_DEVICE_INFORMATION);
            if (p == null)
                return imgname;
            var xpi = ((XryImageIfcClr_4_1)_imgInfo._image).GetProperty(p.GetId(), XPropType.XPROPTYPE_DEVICE_PRODUCT_NAME) ??
                ((XryImageIfcClr_4_1)_imgInfo._image).GetProperty(p.GetId(), XPropType.XPROPTYPE_NODE_COMMENT);
            if (xpi != null)
                XryCore.XCoreWrapper.GetPropString(_imgInfo._image, xpi, ref imgname);
            return imgname;
        }

        public virtual XNode AcquirePredefNode(NODEID nodeId)
        {
            // Null is returned both when no image is held and when the library finds no such
            // predefined node; a found node is wrapped with this image's info.
            if (_imgInfo._image != null)
            {
                var node = ((XryImageIfcClr_4_1)_imgInfo._image).AcquirePredefNode(nodeId);
                if (node != null)
                {
                    return new XNode(_imgInfo, node);
                }
            }
            return null;
        }

        public virtual XNode GetNodeById(NODEID nodeId)
        {
            if (_imgInfo._image != null)
            {
                // Unlike AcquirePredefNode, this resolves any node id through GetNode; the null
                // rules are the same.
                var node = ((XryImageIfcClr_4_1)_imgInfo._image).GetNode(nodeId);
                if (node != null)
                {
                    return new XNode(_imgInfo, node);
                }
            }
            return null;
        }

        public bool DeleteNode(NODEID nodeId)
        {
            // Without an image the result is false; otherwise it is whatever the library's
            // DeleteNode returns.
            if (_imgInfo._image == null)
                return false;

            return ((XryImageIfcClr_6_15)_imgInfo._image).DeleteNode(nodeId);
        }

        public virtual ulong GetNodeCount()
        {
            return ((XryImageIfcClr_6_14)_imgInfo._image).GetNodeCount();
        }

        public bool DeleteProperty(XPROPID propId)
        {
            if (_imgInfo._image == null)
                return false;

            return ((XryImageIfcClr_6_15)_imgInfo._image).DeleteProperty(propId);
        }

        public void GetPropertiesByClass(XPROPCLASS cls, List<XPROPID> result)
        {
            // A null list is ignored; otherwise the list is cleared first, so earlier contents are
            // gone before the library appends the matches.
            if (result == null)
                return;

            result.Clear();
            ((XryImageIfcClr_6_14)_imgInfo._image).GetPropertiesOfClass(cls, result);
        }

        public void GetPropertiesByType(XPROPTYPE type, ref List<XPROPID> result)
        {
            // The list is filled in place; the ref parameter is never reassigned, so the caller's
            // reference is unchanged.
            if (result == null)
                return;

            result.Clear();
            ((XryImageIfcClr_6_14)_imgInfo._image).GetPropertiesOfType(type, result);
        }

        public virtual NODEID GetPropertyOwner(XPROPID propertyId)
        {
            return ((XryImageIfcClr_6_14)_imgInfo._image).GetImpliedOwner(propertyId);
        }


        public NODEID CreateTag(string name, System.Windows.Media.Color color, byte[] icon)
        {
            // The library returns the node id of the new tag, which the other tag methods take as
            // tagId.
            UserCollectionDesc_NET ucdn = new UserCollectionDesc_NET(name, color, icon, XRFormat.XRFORMAT_TITLE_DESC_COLOR_ICON16);
            return _imgInfo._image.CreateTag(ucdn);
        }

        public void EditTag(NODEID tagId, string name, System.Windows.Media.Color color, byte[] icon)
        {
            // Builds the same kind of descriptor as CreateTag, so an edit supplies the same fields
            // a tag was created with.
            UserCollectionDesc_NET ucdnEdit = new UserCollectionDesc_NET(name, color, icon, XRFormat.XRFORMAT_TITLE_DESC_COLOR_ICON16);
            ((XryImageIfcClr_6_14)_imgInfo._image).EditTag(tagId, ucdnEdit);
        }

        public void ClearTag(NODEID tagId)
        {
            ((XryImageIfcClr_6_14)_imgInfo._image).ClearTag(tagId);
        }

        public void DeleteTag(NODEID tagId)
        {
            ((XryImageIfcClr_6_14)_imgInfo._image).DeleteTag(tagId);
        }

        /// <summary>
        /// Links a node to a tag by their ids; UntagItem below removes the same link.
        /// </summary>
        public void TagItem(NODEID nodeId, NODEID tagId)
        {
            ((XryImageIfcClr_6_14)_imgInfo._image).TagItem(nodeId, tagId);
        }

        public void UntagItem(NODEID nodeId, NODEID tagId)
        {
            ((XryImageIfcClr_6_14)_imgInfo._image).UntagItem(nodeId, tagId);
        }
    }
}
