/*
 * Wraps data in a keyed, padded layout with an MD5 check and unwraps it again. Encrypt appends the
 * uppercase hex MD5 of the input, then adds 0 to 9 random leading bytes chosen by the key. After
 * every data byte it adds a length byte and that many random bytes. Decrypt walks the same layout,
 * strips the 32-character digest and returns the data only when the digest matches. Both return an
 * empty array on failure.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace ObvaNex
{
    public class Protector
    {
        public static string GetMD5Hash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {

                var val = md5.ComputeHash(data);
                return BitConverter.ToString(val).Replace("-", "");
            }
        }
        /// <summary>
        /// The shift is the last decimal digit of the sum of the key's ASCII codes, from 0 to 9.
        /// Example: key "ab" sums 97 + 98 = 195, giving a shift of 5.
        /// </summary>
        static int GetKeyShift(string Key)
        {
            var keyBytes = Encoding.ASCII.GetBytes(Key);
            int keySum = 0;

            foreach (byte keyVal in keyBytes)
                keySum += keyVal;

            string keySumString = keySum.ToString();

            return int.Parse(keySumString[keySumString.Length - 1].ToString());
        }
        static byte GetRandomByte()
        {
            byte[] b = [0];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return b[0];
        }
        public static byte[] Encrypt(byte[] Input, string Key)
        {
            byte[] outputData;
            try
            {
                List<byte> finalData = new List<byte>();
                outputData = Input;
                foreach(byte value in outputData)
                {
                    finalData.Add(value);
                }
                string md5 = GetMD5Hash(Input);
                outputData = Encoding.UTF8.GetBytes(md5);
                foreach (byte value in outputData)
                {
                    finalData.Add(value);
                }
                List<byte> outdata = new List<byte>();
                int shift = GetKeyShift(Key);
                for(int i=0;i< shift; i++)
                {
                    outdata.Add(GetRandomByte());
                }
                for(int i=0;i< finalData.Count;i++)
                {
                    outdata.Add(finalData[i]);
                    // A padding length of 1 to 8 is stored right after the data byte so Decrypt
                    // can skip the padding.
                    int len = GetRandomByte() % 8 + 1;
                    outdata.Add(Convert.ToByte(len));
                    for(int j=0;j<len;j++)
                    {
                        outdata.Add(GetRandomByte());

                    }
                }
                outputData = outdata.ToArray();
            }
            catch
            {
                outputData = new byte[0];
            }
            return outputData;

        }
        public static byte[] Decrypt(byte[] Input, string Key)
        {
            try
            {
                int shift = GetKeyShift(Key);
                List<byte> finalData = new List<byte>();
                // Each step keeps one data byte, reads the padding length next to it and jumps
                // past both and the padding; a length of 3 moves i by 5.
                for(int i=shift;i< Input.Length - 1;)
                {
                    finalData.Add(Input[i]);
                    byte shiftValue = Input[i + 1];
                    i += (shiftValue+2);
                }
                // The last 32 recovered bytes are the hex digest Encrypt appended. Fewer than 32
                // bytes makes GetRange throw, which yields an empty array.
                var md5 = finalData.GetRange(finalData.Count - 32, 32);

                string retMd5 = Encoding.UTF8.GetString(md5.ToArray());

                finalData = finalData.GetRange(0, finalData.Count - 32);

                string calculatedMd5 = GetMD5Hash(finalData.ToArray());

                // The comparison ignores case, so a lowercase digest also passes.
                if(retMd5.ToLower().Equals(calculatedMd5.ToLower()))
                    return finalData.ToArray();
                return new byte[0];
            }
            catch
            {
                return new byte[0];
            }
        }
    }
}
