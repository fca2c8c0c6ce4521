using System;
using System.Security.Cryptography;
using System.Text;

namespace FT.GenericBL
{
    public static class CommonMethods
    {
        /// <summary>Decrypts Base64 TripleDES text (ECB, PKCS7) whose key is the MD5 hash of the UTF-8 key.</summary>
        public static string DecryptTDES(string cipherText, string key)
        {
            // Text that is not valid Base64 throws FormatException here, before any key is built.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (MD5 md5 = MD5.Create())
            using (TripleDES tripleDes = TripleDES.Create())
            {
                // MD5 gives 16 bytes, which is a two-key TripleDES key. A wrong key usually throws
                // on the PKCS7 padding check, but it can also come back as garbage text.
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = tripleDes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
                }
            }
        }

        /// <summary>Maps the trading API's segment number (MktSegmentId) to ours; any other number comes back unchanged.</summary>
        public static string ConvertToMappedSegmentId(string segmentId)
        {
            switch (segmentId)
            {
                case "8": return "3";   // BSE equity
                case "16": return "5";  // MCX
                case "64": return "8";  // NCDEX
                default: return segmentId;  // 1 NSE equity, 2 NSE F&O, 4 BSE F&O are the same in both
            }
        }
    }
}
