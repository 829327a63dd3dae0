/*
 * Decides at startup whether this copy may keep running, using a license file under the common
 * application data folder and the volume serial number of drive C:. The file is base64 text of
 * TripleDES ciphertext whose plaintext fields are separated by "aaa". A machine-specific value is
 * built from the license date and the serial, encrypted, and compared with the stored key after
 * that key has been decrypted several times. When they match the method simply returns. Otherwise
 * the start and check stamps from the file decide whether the process exits.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Security.Cryptography;

namespace Licensing
{
    class LicenseChecker
    {
        /// <summary>
        /// Only the serial number output is used later. The name and file-system buffers are passed
        /// because the Win32 signature requires them.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetVolumeInformation")]
        private static extern long GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, uint volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemNameBuffer, uint fileSystemNameSize);
        public static string LicenseKey = "";
        public static string LicenseTag = "";
        /// <summary>
        /// Returns normally when the key matches or the trial is still valid. On a failed date
        /// check it sets SettingsHelper.RenMove and ends the process; other failures surface as one
        /// generic exception.
        /// </summary>
        public static void ValidateLicense()
        {
            try
            {
                string brgfirstFileContent = "";
                try
                {
                    // Any read failure is rethrown with code 0x6004, but the outer catch replaces
                    // that exception too, so callers only ever see the final message.
                    using (StreamReader reader = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/.DisablePromotedMenuItems/DPECMI.ref"))
                    {
                        brgfirstFileContent = reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Error when hashing DPECMI.ref"+ "\r\n" +"HIGH CODE: 0x6004");
                }

                string hardDriveName = "C:\\";
                uint serialNumber = 0, maxComponentLength = 0;
                StringBuilder volumeName = new StringBuilder(256);

                uint fileSystemFlags = 0;
                StringBuilder fileSystemName = new StringBuilder(256);
                long volumeResult = 0;
                try { volumeResult = GetVolumeInformation(hardDriveName, volumeName, (uint)volumeName.Capacity, ref serialNumber, ref maxComponentLength, ref fileSystemFlags, fileSystemName, (uint)fileSystemName.Capacity); }
                catch { throw new Exception("Error when hashing DPECMI.ref" + "\r\n" + "HIGH CODE: 0x6005"); }
                // Zero padding means the decrypted plaintext may end in NUL characters, which then
                // stay in the last split field.
                try
                {
                    byte[] originalEnc = (Convert.FromBase64String(brgfirstFileContent));
                    brgfirstFileContent = (Encoding.ASCII.GetString(originalEnc));
                    string decodedContent = brgfirstFileContent;
                    byte[] keyBytes = Encoding.ASCII.GetBytes(Translator.Decode(StringLookup.Get(157)));
                    byte[] ivBytes = Encoding.ASCII.GetBytes(Translator.Decode(StringLookup.Get(186)));
                    byte[] inputBytes = originalEnc;
                    byte[] outputBytes = new byte[0];
                    TripleDES tripleDes = TripleDES.Create();
                    tripleDes.IV = ivBytes;
                    tripleDes.Key = keyBytes;
                    tripleDes.Mode = CipherMode.CBC;
                    tripleDes.Padding = PaddingMode.Zeros;
                    ICryptoTransform transform = tripleDes.CreateDecryptor();
                    outputBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                    brgfirstFileContent = (Encoding.ASCII.GetString(outputBytes));
                }
                catch (Exception)
                {
                    throw new Exception("Error when hashing DPECMI.ref" + "\r\n" + "HIGH CODE: 0x6006");
                }

                // Indexes 0 to 4 are read outside any local try, so text with fewer than five
                // fields throws and ends in the outer catch. A missing index 7 is handled just
                // below.
                string[] brgline = brgfirstFileContent.Split(new[] { "aaa" }, StringSplitOptions.None);

                string licenseDate = brgline[0];
                DisableContextMenuItems.frmAbout.LDT = licenseDate;
                string storedKey = brgline[1];
                string serialText = Convert.ToString(serialNumber);
                string startStamp = brgline[2];
                string checkStamp = brgline[3];
                string durationText = brgline[4];
                string versionText = "";
                bool brgxRef = false;
                // A missing, empty or unparsable version field, or one older than
                // Messages.Version, counts as outdated. For example, stored "3" with current "5"
                // resets the stamps, while a stored "5" keeps them.
                try
                {
                    versionText = brgline[7].Trim();
                    if(versionText == string.Empty)
                    {
                        brgxRef = true;
                    }
                    else
                    {
                        int storedVersion = int.Parse(versionText);
                        int currentVersion = int.Parse(Messages.Version);
                        if (currentVersion > storedVersion)
                        {
                            brgxRef = true;
                        }
                    }
                }
                catch
                {
                    brgxRef = true;
                }
                if (brgxRef)
                {
                    DateTime _now_refFile = DateTime.Now;
                    // Both stamps become the current local time, so the later date checks measure
                    // the trial from now. This method never writes them back to the file.
                    startStamp = _now_refFile.Year.ToString(StringLookup.Get(669)) + _now_refFile.Month.ToString(StringLookup.Get(674)) + _now_refFile.Day.ToString(StringLookup.Get(674)) + _now_refFile.Hour.ToString(StringLookup.Get(674)) + _now_refFile.Minute.ToString(StringLookup.Get(674)) + _now_refFile.Second.ToString(StringLookup.Get(674));
                    checkStamp = startStamp;
                }
                // Tying the license date to the C: volume serial makes the expected key differ
                // from one machine to another.
                string brgfourthlineSub84 = Translator.Decode(StringLookup.Get(293)) + licenseDate + Translator.Decode(StringLookup.Get(293)) + serialText + Translator.Decode(StringLookup.Get(293)) + Translator.Decode(StringLookup.Get(318)) + Translator.Decode(StringLookup.Get(293));
                string brgencodePK = "";
                try
                {
                    byte[] keyBytes = Encoding.ASCII.GetBytes(Translator.Decode(StringLookup.Get(349)));
                    byte[] ivBytes = Encoding.ASCII.GetBytes(Translator.Decode(StringLookup.Get(386)));
                    byte[] inputBytes = Encoding.ASCII.GetBytes(brgfourthlineSub84);
                    byte[] outputBytes = new byte[0];
                    TripleDES tripleDes = TripleDES.Create();
                    tripleDes.IV = ivBytes;
                    tripleDes.Key = keyBytes;
                    tripleDes.Mode = CipherMode.CBC;
                    tripleDes.Padding = PaddingMode.Zeros;
                    ICryptoTransform transform = tripleDes.CreateEncryptor();
                    outputBytes = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                    brgencodePK = (Convert.ToBase64String(outputBytes));
                }
                catch (Exception)
                {
                    throw new Exception("Error when generating PK"+ "\r\n" + "HIGH CODE: 0x6007");
                }
                int sizeLow = -230, sizeHigh = 42;
                // The array length works out to 100: -230 + 42 = -188, negated is 188, halved is
                // 94, plus 6 is 100. Its upper bound is therefore 99, which the comparison below
                // uses.
                string[] brgkeyPK34 = new string[(-(sizeLow + sizeHigh) / 2) + 6];
                // These Substring calls need brgencodePK to be at least 13 characters long.
                // Shorter text throws and is caught by the outer catch.
                int fourthChar = char.Parse(brgencodePK.Substring(3, 1));
                int thirteenthChar = char.Parse(brgencodePK.Substring(12, 1));
                int thirdLastChar = char.Parse(brgencodePK.Substring(brgencodePK.Length - 3, 1));
                int twelfthLastChar = char.Parse(brgencodePK.Substring(brgencodePK.Length - 12, 1));
                // Here % binds tighter than ^. For example, with 'A' (65) third from last, 'B'
                // (66) fourth and 'C' (67) twelfth from last: 66 % 5 = 1, 65 ^ 1 = 64, 64 % 24 =
                // 16, 67 % 12 = 7, 16 + 7 = 23, 23 % 12 = 11, and 11 + 3 = 14. Because char codes
                // are non-negative, rounds always lies between 3 and 14.
                int rounds = ((thirdLastChar ^ fourthChar % 5) % 24 + twelfthLastChar % 12) % 12 + 3;
                byte[] decryptedBytes = new byte[0];
                // Each pass base64-decodes the current storedKey, decrypts it and trims NULs. The
                // result becomes the input of the next pass. Any failure sets storedKey to "1" and
                // stops the loop.
                while (true)
                {
                    try
                    {
                        byte[] cipherBytes = Convert.FromBase64String(storedKey);
                        byte[] keyBytes = Encoding.ASCII.GetBytes(Translator.Decode(StringLookup.Get(458)));
                        byte[] ivBytes = Encoding.ASCII.GetBytes(Translator.Decode(StringLookup.Get(497)));
                        
                        TripleDES tripleDes = TripleDES.Create();
                        
                        tripleDes.IV = ivBytes;
                        tripleDes.Key = keyBytes;
                        tripleDes.Mode = CipherMode.CBC;
                        tripleDes.Padding = PaddingMode.Zeros;
                        ICryptoTransform transform = tripleDes.CreateDecryptor();
                        decryptedBytes = transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                        string decryptedText = Encoding.ASCII.GetString(decryptedBytes);
                        storedKey = decryptedText.Trim('\0');
                        decryptedBytes = Encoding.ASCII.GetBytes(storedKey);
                    }
                    catch(Exception)
                    {
                        storedKey = "1";
                        break;
                    }
                    //Exit the loop
                    rounds -= Math.Min(340 * 340, 1);
                    // Math.Min(340 * 340, 1) is 1 and Math.Sin(0) is 0, so the loop ends after
                    // exactly rounds passes unless a decryption fails first.
                    if (!(rounds > Math.Sin(0)))
                    {
                        break;
                    }
                }
                DisableContextMenuItems.Levenshtein levenshtein = new DisableContextMenuItems.Levenshtein();
                // idx is 100 only when iLD returns 0 for the encrypted machine value plus a
                // looked-up suffix compared with the decrypted key.
                int idx = (100 - levenshtein.iLD((brgencodePK + Translator.Decode(StringLookup.Get(530))), storedKey));
                // The two comparisons together mean idx is not 100. A matching key skips every
                // date check below.
                if (idx - 1 < brgkeyPK34.GetUpperBound(0) || idx - 1 > brgkeyPK34.GetUpperBound(0))
                {
                    // If parsing fails and the registry key below is absent, startDate stays at
                    // the current time.
                    DateTime startDate = DateTime.Now;
                    try
                    {
                        startDate = ParseTimestamp(startStamp);
                    }
                    catch
                    {
                        // When HKCU\SOFTWARE\DisablePromotedMenuItemsD exists, an unreadable stamp
                        // ends the process without setting RenMove.
                        RegistryKey rk = Registry.CurrentUser;
                        rk = rk.OpenSubKey("SOFTWARE\\DisablePromotedMenuItemsD");
                        if (rk != null)
                        {
                            Environment.Exit(0);
                        }
                    }
                    DateTime checkDate = DateTime.Now;
                    try
                    {
                        checkDate = ParseTimestamp(checkStamp);
                    }
                    catch
                    {
                        RegistryKey rk = Registry.CurrentUser;
                        rk = rk.OpenSubKey("SOFTWARE\\DisablePromotedMenuItemsD");
                        if (rk != null)
                        {
                            Environment.Exit(0);
                        }
                    }
                    DateTime now = DateTime.Now;
                    // A current time earlier than the start stamp sets the flag and exits the
                    // process.
                    if (now.CompareTo(startDate) < 0)
                    {
                        DisableContextMenuItems.SettingsHelper.RenMove = true;
                        Environment.Exit(0);
                    }
                    else
                    {
                        now = DateTime.Now;
                        // The same rule applies to the check stamp, so it must also lie in the
                        // past.
                        if (now.CompareTo(checkDate) < 0)
                        {
                            DisableContextMenuItems.SettingsHelper.RenMove = true;
                            Environment.Exit(0);
                        }
                        else
                        {
                            // The expiry is the start plus a day count parsed from looked-up text.
                            // If that text parsed to 30, a start 31 days back would already be
                            // expired.
                            DateTime expiryDate = startDate.AddDays(int.Parse(Translator.Decode(StringLookup.Get(18355))));
                            if (expiryDate.CompareTo(DateTime.Now) < 0)
                            {
                                //expired
                                DisableContextMenuItems.SettingsHelper.RenMove = true;
                                Environment.Exit(0);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Every exception in the body, including the coded ones above, ends up replaced
                // here by this single message.
                throw new Exception("Error when hashing DPECMI.ref" + StringLookup.Get(590));
            }
        }
        /// <summary>
        /// Reads a stamp by fixed positions: characters 0–3 give the year, then two characters each
        /// for month, day, hour, minute and second. Strings shorter than 14 characters, non-digits
        /// or impossible values throw, and every caller catches that.
        /// </summary>
        private static DateTime ParseTimestamp(string timestamp)
        {
            return new DateTime(
                int.Parse(timestamp.Substring(0, 4)),
                int.Parse(timestamp.Substring(4, 2)),
                int.Parse(timestamp.Substring(6, 2)),
                int.Parse(timestamp.Substring(8, 2)),
                int.Parse(timestamp.Substring(10, 2)),
                int.Parse(timestamp.Substring(12, 2)));
        }
    }
}
