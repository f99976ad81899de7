/*
 * Wraps an XryFile behind two factory methods that turn any status other than S_OK into an
 * ApplicationException. It then forwards the name, flags, image access, closing and saving to the
 * wrapped file. Only CreateXryFile and OpenXryFile set the wrapped file, so an instance built with
 * the implicit parameterless constructor has none: GetImage, CloseFile and SaveFile then throw,
 * and LoadImages returns its preset status. The image count is cached: it is zero for a new file,
 * read once on open, and refreshed only by a successful LoadImages.
 */
using System;
using System.IO;
using XryCoreClr;
using XryCore;

namespace XTypes6
{
    public class XFile
    {
        private XryFile _xryFile;
        private uint _imageCount;

        public static XFile CreateXryFile(string path, ulong chunkSize, uint flags, string password)
        {
            XryFile xryFile = new XryFile();

            STATUS createStatus;
            // An empty password selects the overload without a password; any other string is
            // handed to the wrapper.
            if (password.Length > 0)
                createStatus = xryFile.Create(path, chunkSize, flags, password);
            else
                createStatus = xryFile.Create(path, chunkSize, flags);

            // On failure the exception message is followed by a line break and the status text
            // from XCoreWrapper.GetStatusMessage.
            if (createStatus == STATUS.S_OK)
                return new XFile() 
                { 
                    _xryFile = xryFile, 
                    _imageCount = 0 
                };
            else
                throw new ApplicationException("Error in XFile::CreateXryFile()\n" + XCoreWrapper.GetStatusMessage(createStatus)); 
        }

        /// <summary>
        /// Any status other than S_OK from Open becomes an ApplicationException carrying the status
        /// message; the wrapper's own exceptions pass through. Read and write access is requested by
        /// default.
        /// </summary>
        public static XFile OpenXryFile(string path, string password, XRYFILEMODE mode = XRYFILEMODE.EOpenRead | XRYFILEMODE.EOpenWrite)
        {
            XryFile xryFile = new XryFile();
            // The combined mode flags are converted to the uint the wrapper's Open expects.
            STATUS openStatus = xryFile.Open(path, password, Convert.ToUInt32(mode));
            if (openStatus != STATUS.S_OK)
                throw new ApplicationException("Error in XFile::OpenXryFile()\n" + XCoreWrapper.GetStatusMessage(openStatus));
            
            return new XFile() 
            { 
                _xryFile = xryFile, 
                _imageCount = xryFile.GetImageCount() 
            };
            
        }

        public virtual string FileName
        {
            get { return _xryFile.GetName(); }
        }

        public virtual uint ImageCount
        {
            get { return _imageCount; }
        }

        public virtual bool Encrypted
        {
            get
            {
                ulong flags = _xryFile.GetFlags();
                // Only the bit with value 2 is tested: flags 6 give 6 & 2 = 2 and true, while
                // flags 5 give 0 and false.
                return (flags & 2) != 0;
            }
        }

 
        public XryFileWrapper TheFileWrapper
        {
            get { return _xryFile.FileWrapper; }
        }

        public virtual STATUS LoadImages(string password = null)
        {
            // Callers get this preset status when no file is held; otherwise it is replaced by the
            // load result.
            STATUS st = unchecked((STATUS)0xA0000017);
            if (_xryFile != null)
            {
                st = password == null ? _xryFile.LoadImages() : _xryFile.LoadImages(password);
                
                // Only a zero status refreshes the cached count; after any other status ImageCount
                // keeps its previous value.
                if (st == 0)
                    _imageCount = _xryFile.GetImageCount();
            }
            return st;
        }

        public virtual XImage GetImage(uint index)
        {
            // Each call builds a new XImage around the image at that index and records the index
            // so IndexInFile can report it.
            if (_xryFile != null)
                return new XImage(_xryFile.GetImage(index), index);
            else
                throw new ApplicationException("Error in XFile::GetImage()");
        }

        public virtual void CloseFile()
        {
            if (_xryFile != null)
                _xryFile.Close();
            else
                throw new ApplicationException("Error in XFile::CloseFile()");
        }

        public virtual void SaveFile()
        {
            if (_xryFile != null)
                _xryFile.Save();
            else
                throw new ApplicationException("Error in XFile::SaveFile()");
        }

        public virtual STATUS SaveFile(string fileName)
        {
            // Unlike the parameterless SaveFile, this overload hands the SaveAs status back to the
            // caller instead of dropping it.
            if (_xryFile != null)
                return _xryFile.SaveAs(fileName);
            else
                throw new ApplicationException("Error in XFile::SaveFile(fileName)");
        }

    }
}
