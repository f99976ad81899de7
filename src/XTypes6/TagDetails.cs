/*
 * Plain holders describing tags found in images. TagInfoClass keeps flat tag data, TagImage pairs
 * an image and its number with a tag node, and TagInformation gathers TagImage objects in the
 * order they are added. Every property of TagInfoClass and TagImage is set only in its
 * constructor, behind a private setter.
 */
using System.Collections;
using XryCoreClr;

namespace XTypes6
{
    public class TagInfoClass
    {
        public TagInfoClass(XImage image, int imageNr, uint nodeId, string name, int number, string imageName)
        {
            Image = image;
            ImageNumber = imageNr;
            NodeId = nodeId;
            Name = name;
            TagNumber = number;
            ImageName = imageName;
        }

        public XImage Image {get; private set;}
        public string ImageName { get; private set; }
        public int ImageNumber { get; private set; }
        public uint NodeId { get; private set; }
        public string Name { get; private set; }
        public int TagNumber { get; private set; }
    }

    public class TagInformation
    {/// <summary>
        /// The array containing the TagImages, each containing a tag node reference.
        /// </summary>
        public ArrayList TagImageList 
        {
            get
            {
                return _tagImageList;
            }
        }

        /// <summary>
        /// TagImageList returns this backing list as is, so outside code can change it; elements
        /// come back as object and must be cast to TagImage.
        /// </summary>
        ArrayList _tagImageList = new ArrayList();

        /// <summary>
        /// Appends without checking for null or duplicates, so insertion order is kept.
        /// </summary>
        public void Add(TagImage tagImage)
        {
            _tagImageList.Add(tagImage);
        }
    }

    /// <summary>
    /// Information about a tag in a given image.
    /// </summary>
    public class TagImage
    {
        public TagImage(XImage image, int imageNr, XNode tagNode)
        {
            Image = image;
            ImageNr = imageNr;
            TagNode = tagNode;
        }

        public XImage Image { get; private set; }
        public int ImageNr { get; private set; }
        public XNode TagNode { get; private set; }
    }


}
