using System;
using System.IO;
using XTypes6;
using Xunit;

// The core keeps its language and XRT texts in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XTypes6.Tests
{
    /// <summary>
    /// Fresh copies of stubs/sample.xry, so that no test changes another's input.
    /// </summary>
    static class Sample
    {
        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xtypes6-tests", Guid.NewGuid().ToString())).FullName;
        }

        public static string Copy()
        {
            string path = Path.Combine(NewFolder(), "sample.xry");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample.xry"), path);
            return path;
        }

        /// <summary>
        /// The phone image of a fresh copy.
        /// </summary>
        public static XImage Phone()
        {
            return XFile.OpenXryFile(Copy(), string.Empty).GetImage(0);
        }
    }
}
