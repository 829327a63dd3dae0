/*
 * xUnit tests check that the licence check throws an "Error when hashing DPECMI.ref" exception
 * when the reference file is absent, empty or plain text, and that the edit-distance method gives
 * known counts.
 */
using System;
using System.IO;
using Licensing;
using Xunit;

namespace DisableContextMenuItems.Tests
{
    public class LicenseCheckerTests
    {
        [Fact]
        public void ValidateLicense_RefusesMissingEmptyOrPlainTextRefFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/.DisablePromotedMenuItems";
            string refFile = folder + "/DPECMI.ref";
            // Recorded so the finally block removes the shared folder only if this test created
            // it.
            bool folderWasThere = Directory.Exists(folder);
            // Needs a machine with no licence file; otherwise the test fails here rather than
            // overwriting an existing one.
            Assert.False(File.Exists(refFile));
            try
            {
                Assert.StartsWith("Error when hashing DPECMI.ref", Assert.Throws<Exception>(() => LicenseChecker.ValidateLicense()).Message);
                Directory.CreateDirectory(folder);
                foreach (string content in new[] { "", "this is no licence" })
                {
                    File.WriteAllText(refFile, content);
                    Assert.StartsWith("Error when hashing DPECMI.ref", Assert.Throws<Exception>(() => LicenseChecker.ValidateLicense()).Message);
                }
            }
            finally
            {
                File.Delete(refFile);
                if (!folderWasThere && Directory.Exists(folder))
                {
                    Directory.Delete(folder);
                }
            }
        }

        [Fact]
        public void Levenshtein_CountsInsertionsDeletionsAndSubstitutions()
        {
            Levenshtein levenshtein = new Levenshtein();
            Assert.Equal(0, levenshtein.iLD("abc", "abc"));
            Assert.Equal(3, levenshtein.iLD("", "abc"));
            Assert.Equal(3, levenshtein.iLD("abc", ""));
            // kitten to sitting: substitute k with s and e with i, then insert g, giving 3.
            Assert.Equal(3, levenshtein.iLD("kitten", "sitting"));
            Assert.Equal(2, levenshtein.iLD("flaw", "lawn"));
        }
    }
}
