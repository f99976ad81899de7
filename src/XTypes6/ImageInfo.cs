/*
 * Pairs a wrapped core image with an unsigned index, held as plain mutable fields.
 */
using XryCore;

namespace XTypes6
{
    internal struct ImageInfo
    {
        public XryCore.XryImageWrapper _image;
        public uint _indexInFile;
    }


}
