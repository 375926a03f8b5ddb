/*
 * Computes the MD5 digest of a whole file read as a stream and returns it as 32 lowercase
 * hexadecimal characters, two per byte.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibrary.Services
{
    public class MD5Checker
    {
        public static string GetHash(string filePath)
        {
            var filenameToHash1 = filePath;

            StringBuilder sb = new StringBuilder();
            MD5 md5 = MD5.Create();

            using (FileStream fs = File.OpenRead(filenameToHash1))
            {
                foreach (byte b in md5.ComputeHash(fs))
                {
                    // x2 pads each byte to two digits, so 0x0A becomes "0a".
                    sb.Append(b.ToString("x2").ToLower());
                }
            }

            return sb.ToString();
        }


    }
}
