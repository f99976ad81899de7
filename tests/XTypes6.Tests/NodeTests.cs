/*
 * Checks how an XNode reads its properties in stored order or in a requested layout, how a changed
 * tree survives a save and reopen, and how relevance marks are read, written and reported. Most
 * tests use Sample.Phone; the save test works on a copy made by Sample.
 */
using System.Collections.Generic;
using System.Linq;
using XryCore;
using XryCoreClr;
using Xunit;

namespace XTypes6.Tests
{
    public class NodeTests
    {
        [Fact]
        public void Properties_ReadInStoredOrder()
        {
            XNode numbers = Sample.Phone().GetNodeById((NODEID)101);
            List<XProp> properties;
            // The group's typed-number property, shown as Phone numbers, comes first and is
            // followed by the two numbers.
            numbers.GetProperties(out properties);
            Assert.Equal(new[] { "Phone numbers", "+46 70 123 45 67", "+46 8 765 43 21" }, properties.Select(prop => prop.ShortText));

            uint phoneNumber = (uint)XPROPTYPE.XPROPTYPE_CONTACT_PHONE_NUMBER;
            Assert.Equal("+46 8 765 43 21", numbers[phoneNumber, 1].ShortText);
            // There are only two numbers, so index 2 gives null.
            Assert.Null(numbers[phoneNumber, 2]);
            Assert.Equal("Contact phone number", numbers.GetPropDesc(XPROPTYPE.XPROPTYPE_CONTACT_PHONE_NUMBER));

            // One slot per expected copy, in stored order, with null where fewer exist.
            var sorted = numbers.GetSortedPropertyList(new List<XNode.PropertyInfoTriplet>
            {
                new XNode.PropertyInfoTriplet { Property = XPROPTYPE.XPROPTYPE_CONTACT_PHONE_NUMBER, Count = 3 },
                new XNode.PropertyInfoTriplet { Property = XPROPTYPE.XPROPTYPE_NODE_XRT, Count = 1 },
            });
            // The slots follow the order requested, not the stored order. Three phone slots come
            // first, and the third is null because only two numbers exist; the typed-number
            // property, stored first, comes last.
            Assert.Equal(new[] { "+46 70 123 45 67", "+46 8 765 43 21", null, "Phone numbers" }, sorted.Select(prop => prop?.ShortText));
        }

        [Fact]
        public void ChangedTree_SurvivesSaveAndReopen()
        {
            string path = Sample.Copy();
            XFile file = XFile.OpenXryFile(path, string.Empty);
            XImage phone = file.GetImage(0);
            XNode item = phone.AcquirePredefNode(XNodeId.XNODEID_CONTACTS).CreateItem();
            Assert.True(item.CreateProperty(XPROPTYPE.XPROPTYPE_CONTACT_NAME).SetString("Cecilia Ceder"));
            item.CreateGroup(XRTYPEDNUM.XRTY_GROUP_PHONE_NUMBERS).CreateProperty(XPROPTYPE.XPROPTYPE_CONTACT_PHONE_NUMBER).DataString = "+46 70 999 99 99";
            XNode attachment = item.CreateAttachment();
            // The final argument gives how many of the bytes to store, here all 3.
            Assert.True(attachment.CreateUserDataProperty(XPROPTYPE.XPROPTYPE_FILE_DATA).SetData(XRFORMAT.bin, new byte[] { 1, 2, 3 }, 3));
            Assert.True(attachment.CreateProperty(XPROPTYPE.XPROPTYPE_NODE_COMMENT).SetBoolValue(true));
            Assert.True(phone.GetNodeById((NODEID)300).GetProperty(XPropType.XPROPTYPE_NODE_XRT).SetXrtValue(XRTYPEDNUM.XRTY_ITEM_SMS));
            Assert.True(phone.DeleteNode((NODEID)110));
            file.SaveFile();

            XImage reopened = XFile.OpenXryFile(path, string.Empty).GetImage(0);
            // The ids from before the save find the same nodes after reopening, so ids must
            // survive the save.
            XNode again = reopened.GetNodeById(item.GetId());
            Assert.Equal("Cecilia Ceder", again.GetProperty(XPROPTYPE.XPROPTYPE_CONTACT_NAME).DataString);
            Assert.Equal("+46 70 999 99 99", again[(uint)XRTYPEDNUM.XRTY_GROUP_PHONE_NUMBERS, 0, true].GetProperty(XPROPTYPE.XPROPTYPE_CONTACT_PHONE_NUMBER).DataString);
            XNode attached = reopened.GetNodeById(attachment.GetId());
            Assert.Equal(new byte[] { 1, 2, 3 }, attached.GetProperty(XPROPTYPE.XPROPTYPE_FILE_DATA).ToStream().ToArray());
            // Only the success of the read is asserted; the flag's value is not checked.
            Assert.True(attached.GetProperty(XPropType.XPROPTYPE_NODE_COMMENT).GetBoolValue(out bool flag));
            Assert.Equal(XRTYPEDNUM.XRTY_ITEM_SMS, reopened.GetNodeById((NODEID)300).ItemType);
            Assert.Null(reopened.GetNodeById((NODEID)110));
        }

        [Fact]
        public void Relevance_IsReadAndMarked_CreatingThePropertyWhenMissing()
        {
            XImage phone = Sample.Phone();
            XNode first = phone.GetNodeById((NODEID)200);
            XNode second = phone.GetNodeById((NODEID)201);
            // The item-level value is 1 while the property's sort value is 2, so the two use
            // different scales. The first message has no relevance property and reads as 0.
            Assert.Equal(1, second.ToXryRelevance);
            Assert.Equal(2, second.GetProperty(XPropType.XPROPTYPE_NODE_RELEVANCE).SortOnRelevance);
            Assert.Equal(0, first.ToXryRelevance);
            Assert.Null(first.GetProperty(XPropType.XPROPTYPE_NODE_RELEVANCE));

            var changed = new List<string>();
            first.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Setting a mark on an item without one creates the property. Each setter raises
            // PropertyChanged with its own name, in the order the setters are called.
            first.ToXryRelevance = -1;
            first.Selected = 1;
            first.FoundCount = 3;
            Assert.Equal(XRTYPEDNUM.XRTY_NOT_RELEVANT, first.GetProperty(XPropType.XPROPTYPE_NODE_RELEVANCE).GetXrtValue());
            Assert.Equal(-1, first.ToXryRelevance);
            Assert.Equal(new[] { "ToXryRelevance", "Selected", "FoundCount" }, changed);
        }

        [Fact]
        public void ToXrtyRelevance_MapsMarksBothWays_AndStoresOtherValuesAsNotRelevant()
        {
            XProp mark = Sample.Phone().GetNodeById((NODEID)201).GetProperty(XPropType.XPROPTYPE_NODE_RELEVANCE);
            // The mapping runs both ways: 0 is relevant, 1 remarkable and -1 not relevant.
            var cases = new[] { (0, XRTYPEDNUM.XRTY_RELEVANT), (1, XRTYPEDNUM.XRTY_REMARKABLE), (-1, XRTYPEDNUM.XRTY_NOT_RELEVANT) };
            foreach (var (value, xrt) in cases)
            {
                mark.ToXrtyRelevance = value;
                Assert.Equal(xrt, mark.GetXrtValue());
                Assert.Equal(value, mark.ToXrtyRelevance);
            }
            mark.ToXrtyRelevance = 1;
            // Setting 7 after 1 stores not relevant instead of keeping remarkable, so a value
            // outside the map overwrites the mark.
            mark.ToXrtyRelevance = 7;
            Assert.Equal(XRTYPEDNUM.XRTY_NOT_RELEVANT, mark.GetXrtValue());
        }
    }
}
