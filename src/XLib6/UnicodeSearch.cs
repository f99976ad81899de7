namespace XLib6 {
public class UnicodeSearch {
  private XryCommon.DictionarySearch _ds;

  public UnicodeSearch(bool caseSensitive) {
    _ds = new XryCommon.DictionarySearch(caseSensitive);
  }
	public uint SearchString(string searchedString, uint startOffset, uint lengthOfSearch) {
    uint startOffset_ = startOffset;
    uint lengthOfSearch_ = lengthOfSearch;
      uint ret = _ds.SearchString(searchedString, startOffset_, lengthOfSearch_);
      return ret;
  }

	public uint SearchStringWholeWord(string searchedString, uint startOffset, uint lengthOfSearch) {
      uint ret = _ds.SearchStringWholeWord(searchedString, startOffset, lengthOfSearch);
      return ret;
  }

	public string GetSearchHit(uint hitIndex) {
      string ret = _ds.GetSearchHit(hitIndex);
      return ret;
  }

	public uint GetSearchHitOffset(uint hitIndex) {
      uint ret = _ds.GetSearchHitOffset(hitIndex);
      return ret;
  }

	public void AddString(string strToAdd) {
      _ds.AddString(strToAdd);
  }
}

}
