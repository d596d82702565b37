/*
 * Encrypts and decrypts strings with DES, taking a UTF-8 string in and giving Base64 out, using an
 * eight-character key. Also hashes strings with MD5 into 32- or 16-character lowercase hex. The
 * nested sealed classes Encryption.MD5 and Encryption.DES only inherit, so the same static methods
 * can be reached through those names.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Web.Security;
using System.Text;

namespace CoreClassLibrary
{
    /// <summary>
    ///加密技术 BLL
    /// </summary>
    public sealed class Encryption
    {
        /// <summary>
        ///  MD5加密
        /// </summary>
        public sealed class MD5 : MD5Encryption
        {
        }

        /// <summary>
        ///  DES加密
        /// </summary>
        public sealed class DES : DESEncryption
        {
        }
    }



    /// <summary>
    ///DESEncryption 的摘要说明
    /// </summary>
    public class DESEncryption
    {
        private static bool boolKey(string sKey)
        {
            // DES needs an 8-byte key, and ASCII encodes one byte per character. A null key throws
            // NullReferenceException here.
            if (sKey.Length == 8)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// des加密
        /// </summary>
        public static string Encrypt(string pToEncrypt, string sKey)
        {
            //密钥长度必须为8位
            if (!boolKey(sKey))
            {
                throw new Exception("密钥必须为8位！");
            }
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {

                // DESCryptoServiceProvider defaults to CBC with PKCS7 padding. A 5-byte input is
                // padded to 8 bytes, which gives 12 Base64 characters.
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(pToEncrypt);

                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                // The same eight bytes serve as both key and IV, and Decrypt must derive them the
                // same way.
                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    // Writes the padded final block. Without it, the last block would be missing
                    // from the output.
                    cs.FlushFinalBlock();
                    cs.Close();
                }
                // MemoryStream.ToArray still works after the CryptoStream has closed the stream.
                string str = Convert.ToBase64String(ms.ToArray());
                ms.Close();
                return str;
            }
        }

        /// <summary>
        /// des解密
        /// </summary>
        public static string Decrypt(string pToDecrypt, string sKey)
        {
            //密钥长度必须为8位
            if (!boolKey(sKey))
            {
                throw new Exception("密钥必须为8位！");
            }
            // Invalid Base64 throws FormatException. A wrong key or altered data can throw
            // CryptographicException when the padding is checked at FlushFinalBlock.
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();
                    cs.Close();
                }
                string str = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
                return str;
            }
        }
    }



    /// <summary>
    /// 其它加密算法
    /// </summary>
    public class MD5Encryption
    {
        /// <summary>
        /// Selects full 32-character output or its 16-character middle slice.
        /// </summary>
        public enum encryptMode
        {
            Code16 = 1,
            Code32 = 2
        }

        /// <summary>
        /// 密码MD5加密
        /// </summary>
        /// <param name="str">登陆密码</param>
        /// <param name="code">加密模式</param>
        public static string MdFiveMethod(string str, encryptMode code)
        {
            if (code == encryptMode.Code16)
            {
                // HashPasswordForStoringInConfigFile returns 32 uppercase hex characters. After
                // lowercasing, Substring(8, 16) keeps characters 8 through 23.
                return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower().Substring(8, 16);
            }
            else
            {
                return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
            }
        }

    }
}
