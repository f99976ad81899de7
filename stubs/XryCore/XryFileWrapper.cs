// Stand-in for the core library, which can't be had: an extraction file, kept as XML that a person
// can read and write. The whole file is read on open and written on save. A file made with a
// password keeps a hash of it and has flag 2 set; its content is not encrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using XryCoreClr;

namespace XryCore
{
    public class XryFileWrapper : XryFileIfcClr_6_14
    {
        const uint OpenRead = 1;
        const uint OpenWrite = 2;
        const ulong EncryptedFlag = 2;

        string _path;
        uint _mode;
        readonly ulong _flags;
        readonly ulong _chunkSize;
        readonly string _passwordHash;
        readonly List<XryImageWrapper> _images;

        /// <summary>
        /// Throws for a missing file, a file not in the format, or a wrong password.
        /// </summary>
        public XryFileWrapper(string path, string password, uint openMode)
        {
            XElement root = XDocument.Load(path).Root;
            if (root.Name != "xry")
                throw new InvalidDataException(path + " is not an extraction file.");
            _passwordHash = (string)root.Attribute("password");
            if (_passwordHash != null && _passwordHash != Hash(password))
                throw new UnauthorizedAccessException("The password for " + path + " is wrong.");
            _path = path;
            _mode = openMode;
            _flags = (ulong?)root.Attribute("flags") ?? 0;
            _chunkSize = (ulong?)root.Attribute("chunkSize") ?? 0;
            _images = root.Elements("image").Select(XryImageWrapper.FromXml).ToList();
        }

        XryFileWrapper(string path, ulong chunkSize, ulong flags, string passwordHash)
        {
            _path = path;
            _mode = OpenRead | OpenWrite;
            _chunkSize = chunkSize;
            _flags = flags;
            _passwordHash = passwordHash;
            _images = new List<XryImageWrapper>();
        }

        /// <summary>
        /// Writes a new file with no images, open for reading and writing; file is null when it
        /// could not be written.
        /// </summary>
        public static STATUS Create(string path, ulong chunkSize, uint flags, string password, out XryFileWrapper file)
        {
            bool locked = !string.IsNullOrEmpty(password);
            file = new XryFileWrapper(path, chunkSize, locked ? flags | EncryptedFlag : flags & ~EncryptedFlag, locked ? Hash(password) : null);
            STATUS status = file.SaveAs(path, true);
            if (status != STATUS.S_OK)
                file = null;
            return status;
        }

        static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }

        public string Name
        {
            get { return _path; }
        }

        public IEnumerable<XryImageWrapper> Images
        {
            get { return _images; }
        }

        public XryImageIfcClr_6_15 GetImage(ulong index)
        {
            return _images[(int)index];
        }

        public ulong GetFlags()
        {
            return _flags;
        }

        /// <summary>
        /// Lets go of the images; the file can't be saved after this.
        /// </summary>
        public void Close()
        {
            _images.Clear();
            _mode = 0;
        }

        public STATUS Save()
        {
            if ((_mode & OpenWrite) == 0)
                return STATUS.STATUS_READ_ONLY;
            return SaveAs(_path, true);
        }

        /// <summary>
        /// With switchToNewFile false, the file stays open under its old path and the new file is
        /// a copy.
        /// </summary>
        public STATUS SaveAs(string path, bool switchToNewFile)
        {
            var root = new XElement("xry", new XAttribute("flags", _flags), new XAttribute("chunkSize", _chunkSize),
                _passwordHash == null ? null : new XAttribute("password", _passwordHash), _images.Select(image => image.ToXml()));
            try
            {
                new XDocument(root).Save(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return STATUS.STATUS_WRITE_FAILED;
            }
            if (switchToNewFile)
                _path = path;
            return STATUS.S_OK;
        }
    }
}
