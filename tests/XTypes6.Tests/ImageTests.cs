/*
 * Checks what an image in the sample reports: its stored values, its node tree and views, where
 * properties are found, how tags gain and lose items, and how deletion works. Tests that save
 * nothing use Sample.Phone. The Parents helper gathers a node's parent ids through GetParents,
 * which fills a list passed by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XryCore;
using XryCoreClr;
using Xunit;

namespace XTypes6.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// The node must exist: GetNodeById gives null for an absent id, and the following call
        /// would then throw.
        /// </summary>
        static List<NODEID> Parents(XImage image, NODEID id)
        {
            var parents = new List<NODEID>();
            image.GetNodeById(id).GetParents(ref parents);
            return parents;
        }

        [Fact]
        public void Image_TellsItsStoredValues()
        {
            XFile file = XFile.OpenXryFile(Sample.Copy(), string.Empty);
            XImage phone = file.GetImage(0);

            Assert.Equal(new Guid("438f9bc5-3984-45c0-a080-6fa6cae683c0"), phone.GetGuid());
            Assert.Equal("Example Phone X2", phone.ToString());
            Assert.Equal("Example Phone X2", phone.GetImageType());
            // The phone image holds 14 nodes and the SIM image 4.
            Assert.Equal(14ul, phone.GetNodeCount());
            Assert.Equal(4ul, file.GetImage(1).GetNodeCount());
            Assert.Equal(1u, file.GetImage(1).IndexInFile);

            // Without a product name, the type falls back to the comment and the name to the class.
            Assert.True(phone.DeleteProperty((XPROPID)1));
            Assert.Equal("Seized 2024-05-02", phone.GetImageType());
            Assert.Equal(typeof(XImage).ToString(), phone.ToString());
            Assert.True(phone.DeleteNode(XNodeId.XNODEID_DEVICE_INFORMATION));
            // Once the device information node is gone, neither a product name nor a comment is
            // left, so the type is empty.
            Assert.Equal(string.Empty, phone.GetImageType());
        }

        [Fact]
        public void NodeTree_ComesBackAsStored()
        {
            XImage phone = Sample.Phone();
            // The view root is reached as the structural parent of device information.
            XNode root = phone.GetNodeById(XLib6.common.GetStructuralParent(XNodeId.XNODEID_DEVICE_INFORMATION));
            var views = new List<XNode>();
            root.GetChildViews(views);
            // GetChildViews keeps stored order, ids 2, 4, 3, 5, 6, while GetChildViewsOrdered
            // returns them in a different order.
            Assert.Equal(new uint[] { 2, 4, 3, 5, 6 }, views.Select(view => (uint)view.GetId()));
            var ordered = new List<XNode>();
            root.GetChildViewsOrdered(ordered);
            Assert.Equal(new[] { "Device information", "Contacts", "Messages", "Pictures", "Tags" }, ordered.Select(view => view.GetViewName()));
            Assert.Equal("The device's address book", ordered[1].GetViewDesc());

            XNode contacts = phone.AcquirePredefNode(XNodeId.XNODEID_CONTACTS);
            // Id 100 is a contact item, not a predefined node, so AcquirePredefNode gives null.
            Assert.Null(phone.AcquirePredefNode((NODEID)100));
            // GetChildItemCount is a property, not a method.
            Assert.Equal(2u, contacts.GetChildItemCount);
            XNode alice = contacts.GetAllChildNodes()[0];
            Assert.Equal(XRTYPEDNUM.XRTY_ITEM_CONTACT, alice.ItemType);
            Assert.Equal(new[] { contacts.GetId() }, Parents(phone, alice.GetId()));
            Assert.Equal(phone.GetGuid(), alice.GetImage().GetGuid());

            // The group is a child, but not counted among the items; the indexer past it is null.
            Assert.Single(alice.GetAllChildNodes());
            Assert.Equal(0u, alice.GetChildrenCount());
            // The indexer takes the group's typed number, the index among the matching children,
            // and a flag. Index 0 is the only group, id 101.
            XNode numbers = alice[(uint)XRTYPEDNUM.XRTY_GROUP_PHONE_NUMBERS, 0, true];
            Assert.Equal((NODEID)101, numbers.GetId());
            Assert.Null(alice[(uint)XRTYPEDNUM.XRTY_GROUP_PHONE_NUMBERS, 1, true]);
            // An attachment counts as a child item, unlike the group, so the count goes from 0 to
            // 1.
            alice.CreateAttachment();
            Assert.Equal(1u, alice.GetChildrenCount());
        }

        [Fact]
        public void Properties_AreFoundAcrossTheImage()
        {
            XImage phone = Sample.Phone();
            // The list starts with 99, and 99 is absent from the result, so the lookup replaces
            // the list's contents rather than adding to them. The later by-type lookup reuses the
            // same list in the same way.
            var ids = new List<XPROPID> { (XPROPID)99 };
            phone.GetPropertiesByClass(XPROPCLASS.XPC_CONTACT, ids);
            Assert.Equal(new uint[] { 11, 13, 14, 16, 18, 19 }, ids.Select(id => (uint)id));
            phone.GetPropertiesByType(XPROPTYPE.XPROPTYPE_MESSAGE_TIME, ref ids);
            Assert.Equal(new uint[] { 22, 25 }, ids.Select(id => (uint)id));

            // Message time 22 belongs to message 200.
            Assert.Equal((NODEID)200, phone.GetPropertyOwner((XPROPID)22));
            // A phone number sits in a group: its owner is the contact that holds the group.
            Assert.Equal((NODEID)100, phone.GetPropertyOwner((XPROPID)13));
        }

        [Fact]
        public void Tags_HoldTheirItemsUntilUntaggedClearedOrDeleted()
        {
            XImage phone = Sample.Phone();
            // In the sample, 400 is a tag that already holds 201, and 200 and 201 are messages.
            NODEID tag = (NODEID)400, first = (NODEID)200, second = (NODEID)201;
            XNode tagNode = phone.GetNodeById(tag);
            Assert.Equal(new[] { second }, tagNode.GetAllChildNodes().Select(node => node.GetId()));

            // The tag becomes a second parent after Messages. The tag lists first ahead of second
            // even though first was tagged later.
            phone.TagItem(first, tag);
            Assert.Equal(new[] { XNodeId.XNODEID_MESSAGES, tag }, Parents(phone, first));
            Assert.Equal(new[] { first, second }, tagNode.GetAllChildNodes().Select(node => node.GetId()));

            phone.UntagItem(second, tag);
            Assert.Equal(new[] { XNodeId.XNODEID_MESSAGES }, Parents(phone, second));
            Assert.Equal(new[] { first }, tagNode.GetAllChildNodes().Select(node => node.GetId()));

            // ClearTag empties the tag but leaves the node usable, whereas DeleteTag below removes
            // the node and the tag parent of each item it held.
            phone.ClearTag(tag);
            Assert.Empty(tagNode.GetAllChildNodes());

            phone.TagItem(second, tag);
            phone.DeleteTag(tag);
            Assert.Null(phone.GetNodeById(tag));
            Assert.Equal(new[] { XNodeId.XNODEID_MESSAGES }, Parents(phone, second));
        }

        [Fact]
        public void DeleteNode_TakesTheSubtree_AndAbsentIdsGiveFalse()
        {
            XImage phone = Sample.Phone();
            // Deleting contact 100 also removes its group 101, so the count drops from 14 to 12.
            Assert.True(phone.DeleteNode((NODEID)100));
            Assert.Null(phone.GetNodeById((NODEID)101));
            Assert.Equal(12ul, phone.GetNodeCount());
            Assert.False(phone.DeleteNode((NODEID)100));
            // Property 13 was a phone number in the deleted group, so it is already gone.
            Assert.False(phone.DeleteProperty((XPROPID)13));
            // An empty image reports false instead of throwing.
            Assert.False(new XImage().DeleteNode((NODEID)1));
        }
    }
}
