/*
 * Everything runs in Main in one pass. The images are read through the XFile and XImage wrappers,
 * and the recursive Print writes the subtree under each view. The edit is checked by saving
 * through the same XFile and then opening the saved path as a second, separate XFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XLib6;
using XryCore;
using XTypes6;

/// <summary>
/// Opens the extraction file named on the command line, prints its images and their trees, marks
/// the first message remarkable and reads the mark back from a saved copy.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        // The first argument must be given, and an empty string is passed as the password.
        XFile file = XFile.OpenXryFile(args[0], string.Empty);
        Console.WriteLine("{0}: encrypted {1}, {2} images", file.FileName, file.Encrypted, file.ImageCount);
        for (uint i = 0; i < file.ImageCount; i++)
        {
            XImage image = file.GetImage(i);
            Console.WriteLine("Image {0}: {1}, {2}, {3} nodes", i, image, image.GetGuid(), image.GetNodeCount());
            // The views are listed under the structural parent of the device-information node, not
            // under that node itself.
            XNode root = image.GetNodeById(common.GetStructuralParent(XNodeId.XNODEID_DEVICE_INFORMATION));
            var views = new List<XNode>();
            root.GetChildViewsOrdered(views);
            foreach (XNode view in views)
            {
                Console.WriteLine("  {0}", view.GetViewName());
                Print(view, "    ");
            }
        }

        // Index 0 of the image list and of the message list is taken without a check, so this
        // needs at least one image and one message.
        XNode message = file.GetImage(0).AcquirePredefNode(XNodeId.XNODEID_MESSAGES).GetAllChildNodes()[0];
        message.ToXryRelevance = 1;
        string copyPath = Path.Combine(Path.GetTempPath(), "sample-copy.xry");
        file.SaveFile(copyPath);
        // The relevance is read from the saved copy, opened again, rather than from the edited
        // file object.
        XFile copy = XFile.OpenXryFile(copyPath, string.Empty);
        Console.WriteLine("Relevance of message {0} in {1}: {2}", (uint)message.GetId(), copyPath,
            copy.GetImage(0).GetNodeById(message.GetId()).ToXryRelevance);
    }

    /// <summary>
    /// Each property is printed with its node's id, then the children one level deeper, so the
    /// output is a depth-first indented tree.
    /// </summary>
    static void Print(XNode node, string indent)
    {
        List<XProp> properties;
        node.GetProperties(out properties);
        foreach (XProp prop in properties)
            Console.WriteLine("{0}{1}: {2}", indent, prop.GetName(node.GetId()), prop.ShortText);
        foreach (XNode child in node.GetAllChildNodes())
            Print(child, indent + "  ");
    }
}
