/*
 * Creates, opens and saves xry files, always in a new folder or in a copy made by Sample, so the
 * sample itself is never written. The tests check that encryption follows the password, that
 * images load in stored order, and that a saved change reaches the disk except when the file was
 * opened read-only.
 */
using System;
using System.IO;
using XLib6;
using XryCore;
using XryCoreClr;
using Xunit;

namespace XTypes6.Tests
{
    public class FileTests
    {
        [Fact]
        public void CreateXryFile_WritesAnEmptyFileWhoseEncryptionFollowsThePassword()
        {
            string folder = Sample.NewFolder();
            string plain = Path.Combine(folder, "plain.xry");
            string locked = Path.Combine(folder, "locked.xry");

            // An empty password gives an unencrypted file; any other password gives an encrypted
            // one, and a new file holds no images.
            Assert.False(XFile.CreateXryFile(plain, 4096, 1, string.Empty).Encrypted);
            Assert.True(XFile.CreateXryFile(locked, 4096, 1, "secret").Encrypted);

            XFile reopened = XFile.OpenXryFile(locked, "secret");
            Assert.True(reopened.Encrypted);
            Assert.Equal(0u, reopened.ImageCount);
            Assert.False(XFile.OpenXryFile(plain, string.Empty).Encrypted);
            // A wrong password must throw; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => XFile.OpenXryFile(locked, "wrong"));

            // A parent folder that does not exist makes creation fail with an
            // ApplicationException, and the exception message carries the write-failed status
            // text.
            var failed = Assert.Throws<ApplicationException>(() => XFile.CreateXryFile(Path.Combine(folder, "missing", "x.xry"), 4096, 1, string.Empty));
            Assert.Contains(common.GetStatusMessage(STATUS.STATUS_WRITE_FAILED), failed.Message);
        }

        [Fact]
        public void OpenXryFile_ReachesTheStoredImagesInOrder()
        {
            string path = Sample.Copy();
            XFile file = XFile.OpenXryFile(path, string.Empty);

            Assert.Equal(path, file.FileName);
            Assert.False(file.Encrypted);
            Assert.Equal(STATUS.S_OK, file.LoadImages());
            Assert.Equal(2u, file.ImageCount);
            Assert.Equal("Example Phone X2", file.GetImage(0).ToString());
            XImage sim = file.GetImage(1);
            Assert.Equal("SIM card", sim.ToString());
            Assert.Equal(1u, sim.IndexInFile);
            file.CloseFile();

            Assert.ThrowsAny<Exception>(() => XFile.OpenXryFile(path + ".missing", string.Empty));
        }

        [Fact]
        public void SaveFile_KeepsChangesButNotInAFileOpenedReadOnly()
        {
            string path = Sample.Copy();
            XFile file = XFile.OpenXryFile(path, string.Empty);
            file.GetImage(1).AcquirePredefNode(XNodeId.XNODEID_DEVICE_INFORMATION)
                .GetProperty(XPropType.XPROPTYPE_DEVICE_PRODUCT_NAME).DataString = "USIM card";
            // SaveFile with no argument writes back to the opened path, and SaveFile with a path
            // writes a second file and returns S_OK.
            file.SaveFile();
            string copy = Path.Combine(Path.GetDirectoryName(path), "copy.xry");
            Assert.Equal(STATUS.S_OK, file.SaveFile(copy));

            // The SIM image's name comes from the product name changed above, so reading it back
            // proves that both saves kept the change.
            Assert.Equal("USIM card", XFile.OpenXryFile(path, string.Empty).GetImage(1).ToString());
            Assert.Equal("USIM card", XFile.OpenXryFile(copy, string.Empty).GetImage(1).ToString());

            XFile readOnly = XFile.OpenXryFile(path, string.Empty, XRYFILEMODE.EOpenRead);
            readOnly.GetImage(1).AcquirePredefNode(XNodeId.XNODEID_DEVICE_INFORMATION)
                .GetProperty(XPropType.XPROPTYPE_DEVICE_PRODUCT_NAME).DataString = "Changed";
            // Saving a file opened with EOpenRead is expected not to throw, yet the file on disk
            // keeps its earlier value.
            readOnly.SaveFile();
            Assert.Equal("USIM card", XFile.OpenXryFile(path, string.Empty).GetImage(1).ToString());
        }
    }
}
