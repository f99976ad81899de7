/*
 * Wraps one XryCommon.DictionarySearch built with the chosen case sensitivity. Every method
 * forwards to that one instance, so added strings, searches and hits read by index all share its
 * state.
 */
namespace XLib6 {
public class UnicodeSearch {
  private XryCommon.DictionarySearch _ds;

  public UnicodeSearch(bool caseSensitive) {
    _ds = new XryCommon.DictionarySearch(caseSensitive);
  }
	public uint SearchString(string searchedString, uint startOffset, uint lengthOfSearch) {
      return _ds.SearchString(searchedString, startOffset, lengthOfSearch);
  }

	public uint SearchStringWholeWord(string searchedString, uint startOffset, uint lengthOfSearch) {
      return _ds.SearchStringWholeWord(searchedString, startOffset, lengthOfSearch);
  }

	public string GetSearchHit(uint hitIndex) {
      return _ds.GetSearchHit(hitIndex);
  }

	public uint GetSearchHitOffset(uint hitIndex) {
      return _ds.GetSearchHitOffset(hitIndex);
  }

	public void AddString(string strToAdd) {
      _ds.AddString(strToAdd);
  }
}

}
