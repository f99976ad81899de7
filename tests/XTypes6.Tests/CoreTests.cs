/*
 * Checks the core lookups on common, the status_codes bit helpers and UnicodeSearch against fixed
 * expected values. Almost every call is static, so the language test changes a setting that later
 * tests also see, and it puts the first language back in a finally block. The two search tests
 * share one helper that builds a searcher with two lowercase words and another that reads each hit
 * by index, up to the count the search call returned.
 */
using System.Collections.Generic;
using System.Linq;
using XLib6;
using XryCore;
using XryCoreClr;
using Xunit;

namespace XTypes6.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Common_LooksThingsUpInTheCore()
        {
            Assert.NotEmpty(common.GetXRYVersion());
            // Several version strings come back, and exactly two of them are expected to be
            // non-empty.
            Assert.Equal(2, common.GetXCoreVersion().Count(version => version.Length > 0));
            Assert.False(common.CanLaunchMkUltra());
            Assert.Equal(XRTCLASS.XRTC_GROUP, common.GetXrtClass(XRTYPEDNUM.XRTY_GROUP_PHONE_NUMBERS));
            Assert.Equal("XRTY_REMARKABLE", common.XrtToStringId(XRTYPEDNUM.XRTY_REMARKABLE));
            Assert.Equal("XPROPTYPE_CONTACT_NAME", common.PropTypeToStringId(XPROPTYPE.XPROPTYPE_CONTACT_NAME));
            Assert.Equal("png", common.GetFileExtension(XRFORMAT.png_bit));
            // A format with no file extension gives the empty string, not null.
            Assert.Equal(string.Empty, common.GetFileExtension(XRFORMAT.text));

            Assert.Equal(XNodeId.XNODEID_ROOT, common.GetStructuralParent(XNodeId.XNODEID_TAGS));
            Assert.Equal("Tags", common.GetViewName(XNodeId.XNODEID_TAGS));
            Assert.Equal("Items marked by the examiner", common.GetViewDescription(XNodeId.XNODEID_TAGS));
            Assert.Equal("TAGS", common.NodeIdToStringId(XNodeId.XNODEID_TAGS));
            // An id that names no node gives the empty string instead of throwing.
            Assert.Equal(string.Empty, common.NodeIdToStringId((NODEID)999));
            Assert.NotEmpty(common.GetTimeZonesList());

            Assert.Equal(XFMTCLASS.XRFMTC_BINARY, XryDefs.GET_XRFMT_CLASS(XRFORMAT.wbmp));
            Assert.Equal((XRFORMAT)3, XryDefs.GET_XRFMT_FMT(XRFORMAT.wbmp));
            Assert.Equal(XPROPCLASS.XPC_MESSAGE, XryDefs.GET_PT_CLASS(XPROPTYPE.XPROPTYPE_MESSAGE_TIME));
        }

        [Fact]
        public void XrtText_FollowsTheLanguageAndThenTheOverride()
        {
            Assert.Equal(2u, common.GetNumberOfLanguages());
            // With two languages the valid indexes are 0 and 1, so index 2 is out of range and its
            // name is empty.
            Assert.Equal(string.Empty, common.GetLanguageName(2));
            common.InitLanguages();
            Assert.Equal("Picture", common.GetXrtText(XRTYPEDNUM.XRTY_ITEM_PICTURE));
            try
            {
                // After the switch the same typed number reads differently, and an override set
                // afterwards takes precedence over the language's own text.
                common.SetLanguage(common.GetLanguageName(1));
                Assert.Equal("Image", common.GetXrtText(XRTYPEDNUM.XRTY_ITEM_PICTURE));
                common.SetXrtOverride(XRTYPEDNUM.XRTY_ITEM_PICTURE, "Photo");
                Assert.Equal("Photo", common.GetXrtText(XRTYPEDNUM.XRTY_ITEM_PICTURE));
            }
            finally
            {
                // Restores the first language even when an assertion above fails, because the
                // setting outlives this test.
                common.SetLanguage(common.GetLanguageName(0));
            }
        }

        [Fact]
        public void StatusMessage_NamesAnUnknownCodeInHex()
        {
            // A known code gives its message text without its hex code, while an unknown warning
            // code gets its eight hex digits written into the message.
            Assert.DoesNotContain("E0000003", common.GetStatusMessage(STATUS.STATUS_READ_ONLY));
            Assert.Contains("A0000017", common.GetStatusMessage(unchecked((STATUS)0xA0000017)));
        }

        [Fact]
        public void MediaType_FourIsBluetoothAndAnyOtherCable()
        {
            // Only 4 maps to BLUETOOTH; 1 stands for every other value, which maps to CABLE.
            Assert.Equal("BLUETOOTH", common.MediaTypeToStringId(4));
            Assert.Equal("CABLE", common.MediaTypeToStringId(1));
        }

        [Fact]
        public void StatusCodes_FollowTheBitRules()
        {
            // The warning built from 0x17 is 0xA0000017. MAKESTATUS puts 5 at bit 16 and keeps
            // only the low 16 bits of 0x10017, which gives 0xA0050017.
            uint warning = status_codes.MAKEXSTATUS(0x17);
            Assert.Equal(0xA0000017u, warning);
            Assert.Equal(0xA0050017u, status_codes.MAKESTATUS(5, 0x10017));
            Assert.True(status_codes.IS_CUSTOMER_ERROR(warning));
            Assert.False(status_codes.IS_CUSTOMER_ERROR(0));

            Assert.True(status_codes.IS_SUCCESS(STATUS.SUCCESS));
            // A warning counts as success alongside SUCCESS, while both error codes do not.
            Assert.True(status_codes.IS_SUCCESS((STATUS)warning));
            Assert.False(status_codes.IS_SUCCESS(STATUS.STATUS_READ_ONLY));
            Assert.False(status_codes.IS_SUCCESS(STATUS.STATUS_INVALID_ARGUMENT));
        }

        /// <summary>
        /// Offsets in this text: Meet 0, ten 8, Meeting 13, tent 24; the length is 29.
        /// </summary>
        const string Text = "Meet at ten. Meeting at tent?";

        /// <summary>
        /// The words are added in lowercase, so only a case-insensitive search matches the
        /// capitalised Meet.
        /// </summary>
        static UnicodeSearch Search(bool caseSensitive)
        {
            var search = new UnicodeSearch(caseSensitive);
            search.AddString("meet");
            search.AddString("ten");
            return search;
        }

        /// <summary>
        /// Pairs each hit's matched text with its offset, for indexes 0 up to count minus 1.
        /// </summary>
        static IEnumerable<(string, uint)> Hits(UnicodeSearch search, uint count)
        {
            for (uint i = 0; i < count; i++)
                yield return (search.GetSearchHit(i), search.GetSearchHitOffset(i));
        }

        [Fact]
        public void UnicodeSearch_FindsEveryWordInTheRangeWithItsOffset()
        {
            UnicodeSearch search = Search(false);
            uint count = search.SearchString(Text, 0, (uint)Text.Length);
            // Matches inside longer words count here: Meet at 13 comes from Meeting and ten at 24
            // from tent. Each hit gives the text as it appears in Text, not the word as it was
            // added.
            Assert.Equal(new[] { ("Meet", 0u), ("ten", 8u), ("Meet", 13u), ("ten", 24u) }, Hits(search, count));
        }

        [Fact]
        public void UnicodeSearch_KeepsToCaseWholeWordsAndTheRange()
        {
            // Case-sensitive: the lowercase meet matches neither Meet, which leaves only the two
            // ten hits.
            Assert.Equal(2u, Search(true).SearchString(Text, 0, (uint)Text.Length));

            UnicodeSearch search = Search(false);
            uint count = search.SearchStringWholeWord(Text, 0, (uint)Text.Length);
            // A whole-word search drops the matches inside Meeting and tent.
            Assert.Equal(new[] { ("Meet", 0u), ("ten", 8u) }, Hits(search, count));
            // A range starting at 1 skips Meet at 0 and stops before Meet at 13 can finish, so
            // only ten remains. Its offset, 8, is still counted from the start of the string, not
            // from the start of the range.
            count = search.SearchString(Text, 1, 15);
            Assert.Equal(new[] { ("ten", 8u) }, Hits(search, count));
        }
    }
}
