/*
 * Exercises Zip the way a COM caller would, through IZip, and checks both the returned exit codes
 * and what is left on disk. The constructor builds a work folder holding data/a.txt and
 * data/sub/b.txt, and Dispose deletes the whole work folder. xUnit makes a new instance for each
 * test, so no test sees another's files.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TorviTro.Tests
{
    /// <summary>
    /// Calls a new Zip through IZip, as a COM caller does. Each test works in a folder of its
    /// own under the temp path, and its zip file takes that folder's unique name.
    /// </summary>
    public class ZipTests : IDisposable
    {
        private readonly IZip m_zip = new Zip();
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each run gets its own folder name.
        /// The zip name reuses it, which also keeps the stale temp file in the first test unique.
        /// </summary>
        private readonly string m_strWorkDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string m_strSourceDir;
        private readonly string m_strZipFile;

        public ZipTests()
        {
            m_strSourceDir = Path.Combine(m_strWorkDir, "data");
            // The zip sits beside the data folder, not inside it, so creating the zip never adds
            // the zip to itself.
            m_strZipFile = Path.Combine(m_strWorkDir, Path.GetFileName(m_strWorkDir) + ".zip");
            Directory.CreateDirectory(Path.Combine(m_strSourceDir, "sub"));
            File.WriteAllText(Path.Combine(m_strSourceDir, "a.txt"), "top");
            File.WriteAllText(Path.Combine(m_strSourceDir, "sub", "b.txt"), "nested");
        }

        public void Dispose()
        {
            // The recursive delete removes the zip, any "out" folder and the source tree in one
            // call.
            Directory.Delete(m_strWorkDir, true);
        }

        [Fact]
        public void CreateThenExtractGivesBackTheFolderUnderItsOwnName()
        {
            var strTargetDir = Path.Combine(m_strWorkDir, "out");
            // A temp file left from an earlier run under the zip's name must not become the zip.
            var strStaleTemp = Path.GetTempPath() + Path.GetFileName(m_strZipFile) + ".tmp";
            // This file is in the temp root, outside the work folder, so Dispose would not remove
            // it; the test deletes it itself after the create call.
            File.WriteAllText(strStaleTemp, "stale");

            Assert.Equal(0, m_zip.CreateZipFromDirectory(m_strSourceDir, m_strZipFile));
            File.Delete(strStaleTemp);
            Assert.Equal(0, m_zip.ExtractToDirectory(m_strZipFile, strTargetDir));

            // Extraction recreates the source folder under its own name, so the files are read
            // from out/data and not from out directly.
            Assert.Equal("top", File.ReadAllText(Path.Combine(strTargetDir, "data", "a.txt")));
            Assert.Equal("nested", File.ReadAllText(Path.Combine(strTargetDir, "data", "sub", "b.txt")));
        }

        [Fact]
        public void CreateOntoAnExistingZipNeedsOverwrite()
        {
            File.WriteAllText(m_strZipFile, "old");

            // Without overwrite, an existing zip path yields 80 and the old file keeps its
            // content.
            Assert.Equal(80, m_zip.CreateZipFromDirectory(m_strSourceDir, m_strZipFile));
            Assert.Equal("old", File.ReadAllText(m_strZipFile));

            Assert.Equal(0, m_zip.CreateZipFromDirectory(m_strSourceDir, m_strZipFile, true));
            Assert.NotEqual("old", File.ReadAllText(m_strZipFile));
        }

        [Fact]
        public void ExtractIntoAnExistingFolderNeedsOverwrite()
        {
            var strTargetDir = Path.Combine(m_strWorkDir, "out");
            var strOldFile = Path.Combine(strTargetDir, "old.txt");
            Directory.CreateDirectory(strTargetDir);
            File.WriteAllText(strOldFile, "old");
            Assert.Equal(0, m_zip.CreateZipFromDirectory(m_strSourceDir, m_strZipFile));

            // An existing target folder yields 267 without overwrite. With overwrite the folder is
            // replaced as a whole, so old.txt disappears.
            Assert.Equal(267, m_zip.ExtractToDirectory(m_strZipFile, strTargetDir));
            Assert.True(File.Exists(strOldFile));

            Assert.Equal(0, m_zip.ExtractToDirectory(m_strZipFile, strTargetDir, true));
            Assert.False(File.Exists(strOldFile));
            Assert.True(File.Exists(Path.Combine(strTargetDir, "data", "a.txt")));
        }

        [Fact]
        public void CreateReportsArgumentAndInputErrors()
        {
            var strMissingDir = Path.Combine(m_strWorkDir, "missing");

            Assert.Equal(160, m_zip.CreateZipFromDirectory(null, m_strZipFile));
            Assert.Equal(160, m_zip.CreateZipFromDirectory(m_strSourceDir, null));
            Assert.Equal(267, m_zip.CreateZipFromDirectory(strMissingDir, m_strZipFile));
            // The missing source is reported even though the zip path is null, so the source check
            // takes precedence over the null zip path.
            Assert.Equal(267, m_zip.CreateZipFromDirectory(strMissingDir, null));
        }

        [Fact]
        public void ExtractReportsArgumentAndInputErrors()
        {
            var strTargetDir = Path.Combine(m_strWorkDir, "out");
            var strNotAZip = Path.Combine(m_strWorkDir, "a.txt");
            File.WriteAllText(strNotAZip, "not a zip");

            Assert.Equal(160, m_zip.ExtractToDirectory(null, strTargetDir));
            Assert.Equal(160, m_zip.ExtractToDirectory(strNotAZip, null));
            // Nothing has created the zip yet in this test, so this path does not exist.
            Assert.Equal(2, m_zip.ExtractToDirectory(m_strZipFile, strTargetDir));

            // BaseLogger writes through Trace, so a listener added here captures the library's
            // error line.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                Assert.Equal(774, m_zip.ExtractToDirectory(strNotAZip, strTargetDir));
            }
            finally
            {
                // Removing the listener in finally keeps later tests from writing into it, even
                // when the assert fails.
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Extracting file " + strNotAZip + " failed", log.ToString());
        }
    }
}
