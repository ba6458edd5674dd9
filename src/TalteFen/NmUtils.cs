/*
 * Decodes hexadecimal text from strings or streams into bytes, orders version strings field by
 * field, and decides whether a directory may be used as a maps directory. Both decoders work two
 * characters per byte and return null at the first pair that is not valid hex.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Globalization;

namespace TalteFen
{
    public class NmUtils
    {
        public static byte[] GetBytes(string strData)
        {
            return NmUtils.GetBytes(strData, 0, strData.Length);
        }

        public static byte[] GetBytes(string strData, int idx, int length)
        {
            // A zero or negative length gives an empty array, which is different from the null
            // returned for bad hex.
            if (length <= 0) {
                return new byte[0];
            }

            // Compute the number of bytes from the string data.
            ArrayList byteList = new ArrayList();

            // Loop through the strData in 2 char intervals; convert each gathered chars into a byte.
            for(int i=idx; i+1 < idx + length; i+=2) {
                // Characters are taken in pairs starting at idx, and an odd final character is
                // ignored, so "0A1" yields the single byte 0x0A.
                string s = strData.Substring(i, 2);

                byte b;
                if (byte.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) {
                    byteList.Add(b);
                } else {
                    return null;
                }
            }

            return (byte[])byteList.ToArray(typeof(byte));
        }

        public static byte[] GetBytes(Stream stream)
        {
            // Compute the number of bytes from the string data.
            ArrayList byteList = new ArrayList();
            ASCIIEncoding ae = new ASCIIEncoding();

            // Loop through the strData in 2 char intervals; convert each gathered chars into a byte.
            byte[] b2 = new byte[2];
            // Reads two ASCII bytes at a time and stops as soon as Read returns fewer than two, so
            // an odd trailing byte is dropped.
            while (stream.Read(b2, 0, 2) == 2) {
                byte b;
                if (byte.TryParse(ae.GetString(b2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) {
                    byteList.Add(b);
                } else {
                    return null;
                }
            }

            return (byte[])byteList.ToArray(typeof(byte));
        }

        public static int VersionComparer(string a, string b)
        {
            // Fields are compared as numbers after a trailing 'h' is trimmed, so "10" sorts after
            // "9". When the numbers are equal, a field ending in 'h' sorts after one without it,
            // so "6.0.07" < "6.0.07h". Non-numeric fields fall back to string comparison, and when
            // all shared fields match, the version with fewer fields sorts first.
            string[] aa = a.Split('.');
            string[] bb = b.Split('.');

            for(int i=0; i<Math.Min(aa.Length, bb.Length); ++i)
            {
                bool aAscii = aa[i].EndsWith("h");
                string aNum = aa[i].TrimEnd('h');
                bool bAscii = bb[i].EndsWith("h");
                string bNum = bb[i].TrimEnd('h');

                int res;
                int aInt, bInt;
                if (int.TryParse(aNum, out aInt) && int.TryParse(bNum, out bInt)) {
                    res = aInt.CompareTo(bInt);
                    if (res == 0)
                    {
                        if (aAscii && !bAscii) {
                            res = 1;
                        } else if (!aAscii) {
                            if (bAscii) {
                                res = -1;
                            }
                        }
                    }
                } else {
                    res = aa[i].CompareTo(bb[i]);
                }
                if (res != 0)
                {
                    return res;
                }
            }
            // Equal
            if (aa.Length < bb.Length) {
                return -1;
            } else if (aa.Length > bb.Length) {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns false only for an existing directory that has content but none of the markers
        /// checked below.
        /// </summary>
        public static bool IsValidMapsDir(string dir, bool withDialog)
        {
            if (!Directory.Exists(dir)) {
                // Nonexistant directories are OK.
                return true;
            }

            if (Directory.GetDirectories(dir).Length <= 0 && Directory.GetFiles(dir).Length <= 0) {
                // Empty dirs are OK
                return true;
            }

            // Directories with a map info file are OK
            if (File.Exists(Path.Combine(dir, NmMapInfo.MapInfoFilename()))) {
                return true;
            }

            // Directories with "diskcache" or "MapLoader" are considered okay (but will be overwritten)
            string diskCacheDir = Path.Combine(dir, "diskcache");
            string mapLoaderDir = Path.Combine(dir, "MapLoader");
            if (Directory.Exists(diskCacheDir) || Directory.Exists(mapLoaderDir)) {
                return true;
            }

            return false;
        }
    }
}
