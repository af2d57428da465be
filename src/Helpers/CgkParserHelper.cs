/*
 * Reads a file whose text is Base64 of a 16-byte IV followed by AES-CBC ciphertext. It decrypts
 * that with a key hashed from a constant, parses the UTF-8 result as a JSON object and returns one
 * or several top-level fields. Both public methods run the same path: File.ReadAllText, then
 * DecryptContent, then JObject.Parse. Nothing is cached, so each call reads and decrypts the file
 * again. Any failure along the path is caught and turned into the caller's default or null values,
 * with only a debug message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace ScreenMark.Helpers
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static class CgkParserHelper
    {
        /// <summary>
        /// DecryptContent hashes this string with SHA-256 to get a 32-byte AES key. If it is
        /// changed, every existing file fails to decrypt, and callers only see default values.
        /// </summary>
        private const string EncryptionKey = "YOUR_ENCRYPTION_KEY"; // 与C#端保持一致

        /// <summary>
        /// 从CGK文件中获取指定字段的值
        /// </summary>
        /// <param name="filePath">CGK文件路径</param>
        /// <param name="fieldName">要获取的字段名</param>
        /// <param name="defaultValue">字段不存在时返回的默认值</param>
        /// <returns>字段值或默认值</returns>
        public static T GetValueFromCgkFile<T>(string filePath, string fieldName, T defaultValue = default)
        {
            // The ArgumentNullExceptions thrown below are caught by the catch of this same try. An
            // empty path or field name therefore yields defaultValue and never reaches the caller.
            try
            {
                if (string.IsNullOrEmpty(filePath))
                    throw new ArgumentNullException(nameof(filePath), "文件路径不能为空");

                if (string.IsNullOrEmpty(fieldName))
                    throw new ArgumentNullException(nameof(fieldName), "字段名不能为空");

                // 读取并解密文件
                string encryptedContent = File.ReadAllText(filePath);
                string jsonContent = DecryptContent(encryptedContent);

                // 解析JSON并获取指定字段
                JObject jsonObject = JObject.Parse(jsonContent);
                // The JObject indexer returns null for an absent key, and the key match is exact
                // and case-sensitive.
                JToken token = jsonObject[fieldName];

                // 如果字段存在且可以转换为目标类型，则返回该值
                return token != null ? token.ToObject<T>() : defaultValue;
            }
            catch (Exception ex)
            {
                // This path is also taken when a present field cannot be converted to T, because
                // ToObject throws and the exception lands here.
                System.Diagnostics.Debug.WriteLine($"获取CGK字段失败: {ex.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// 从CGK文件中获取多个字段的值
        /// </summary>
        /// <param name="filePath">CGK文件路径</param>
        /// <param name="fieldNames">要获取的字段名数组</param>
        /// <returns>包含字段名和对应值的字典</returns>
        public static Dictionary<string, object> GetMultipleValuesFromCgkFile(string filePath, params string[] fieldNames)
        {
            var result = new Dictionary<string, object>();

            // A null or empty name list returns an empty dictionary without touching the file.
            if (fieldNames == null || fieldNames.Length == 0)
                return result;

            try
            {
                string encryptedContent = File.ReadAllText(filePath);
                string jsonContent = DecryptContent(encryptedContent);
                JObject jsonObject = JObject.Parse(jsonContent);

                foreach (var fieldName in fieldNames)
                {
                    var token = jsonObject[fieldName];
                    // An absent field is stored as null. A repeated name just overwrites its own
                    // entry.
                    result[fieldName] = token?.ToObject<object>();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"批量获取CGK字段失败: {ex.Message}");
                // 为所有请求的字段设置null值
                foreach (var fieldName in fieldNames)
                {
                    // A failure in reading, decryption or parsing leaves result empty, so every
                    // requested name gets null. Entries already filled keep their values. Either
                    // way the result holds one key per distinct requested name.
                    if (!result.ContainsKey(fieldName))
                        result[fieldName] = null;
                }
            }

            return result;
        }

        /// <summary>
        /// 解密内容
        /// </summary>
        private static string DecryptContent(string encryptedContent)
        {
            // Convert.FromBase64String skips whitespace such as a trailing newline, but other
            // invalid text throws FormatException. Example: 48 decoded bytes split into a 16-byte
            // IV and 32 bytes (two AES blocks) of ciphertext.
            byte[] combinedData = Convert.FromBase64String(encryptedContent);

            // 提取IV
            byte[] iv = new byte[16];
            Array.Copy(combinedData, 0, iv, 0, iv.Length);

            // 提取加密数据
            byte[] cipherText = new byte[combinedData.Length - iv.Length];
            Array.Copy(combinedData, iv.Length, cipherText, 0, cipherText.Length);

            // 计算密钥
            byte[] key;
            // The key is recomputed on every call from the constant's UTF-8 bytes.
            using (SHA256 sha256 = SHA256.Create())
            {
                key = sha256.ComputeHash(Encoding.UTF8.GetBytes(EncryptionKey));
            }

            // 解密
            using (Aes aesAlg = Aes.Create())
            {
                // Mode and padding must match whatever produced the file. With a wrong key the
                // padding check usually throws CryptographicException, which the public methods
                // catch.
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.Key = key;
                aesAlg.IV = iv;

                using (MemoryStream decryptStream = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(decryptStream, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(cipherText, 0, cipherText.Length);
                        // Without FlushFinalBlock the last block would not be decrypted and its
                        // PKCS7 padding not removed.
                        csDecrypt.FlushFinalBlock();
                    }
                    // MemoryStream.ToArray still works after disposing the CryptoStream has closed
                    // decryptStream.
                    return Encoding.UTF8.GetString(decryptStream.ToArray());
                }
            }
        }
    }
}
