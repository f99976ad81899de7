/*
 * Holds one XryFileWrapper and forwards creation, opening, image access, flags and saving to it,
 * casting to the versioned file interface that each call needs. Open and both LoadImages overloads
 * report S_OK themselves. Whether Open succeeds depends on the wrapper constructor, and LoadImages
 * does not touch the file.
 */
using System;
using System.Linq;
using XryCore;
using XryCoreClr;

namespace XTypes6
{
    public class XryFile
    {
        private XryFileWrapper _file;

        public XryFileWrapper FileWrapper
        {
            get { return _file; }
        }

        /// <summary>
        /// Creates the file on disk through the wrapper and keeps it, open for reading and writing.
        /// </summary>
        public STATUS Create(string path, ulong chunkSize, uint flags)
        {
            // The null password makes this the password-less form of the overload below; the
            // wrapper assigns _file through the out parameter.
            return XryFileWrapper.Create(path, chunkSize, flags, null, out _file);
        }

        public STATUS Create(string path, ulong chunkSize, uint flags, string password)
        {
            return XryFileWrapper.Create(path, chunkSize, flags, password, out _file);
        }

        public STATUS Open(string path, string password, uint openMode)
        {
            // A failure can only surface as an exception from the wrapper constructor, because the
            // status returned here is fixed.
            _file = new XryFileWrapper(path, password, openMode);
            return STATUS.S_OK;
        }

        public uint GetImageCount()
        {
            // A null or empty image sequence gives 0.
            if (_file.Images != null && _file.Images.Any())
                return (uint) _file.Images.Count();

            return 0;
        }

        public void Close()
        {
            _file.Close();
        }

        public string GetName()
        {
            return _file.Name;
        }

        public ulong GetFlags()
        {
            return ((XryFileIfcClr_6_14)_file).GetFlags();
        }

        public STATUS LoadImages()
        {
            return STATUS.S_OK;
        }

        internal STATUS LoadImages(string password)
        {
            return STATUS.S_OK;
        }

        public XryImageWrapper GetImage(uint index)
        {
            // The image from the versioned interface is turned into an XryImageWrapper through its
            // implicit conversion operator.
            return XryCore.XryImageWrapper.op_Implicit(((XryFileIfcClr_6_13)_file).GetImage(index));
        }

        public void Save()
        {
            ((XryFileIfcClr_6_14)_file).Save();
        }

        public STATUS SaveAs(string fileName)
        {
            return ((XryFileIfcClr_6_14)_file).SaveAs(fileName, false);
        }
    }
}
