/*
 * Encrypts and decrypts strings with the Windows data protection API and stores the result as
 * Base64 text. The static Protect and Unprotect do the work. Format and Parse call them with no
 * entropy and the current-user scope, so values the serializer writes can be read back only under
 * the same Windows user account.
 */
using ExtendedXmlSerializer.ContentModel.Conversion;
using ExtendedXmlSerializer.ExtensionModel.Encryption;
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace CalroNia.Wpf.Security
{
    public class DataProtection : IEncryption, IConvert<string>
    {
        /// <summary>
        /// Format method is used by the xml serializer, so it should not be removed even if it is not used by the code (otherwise encryption wont work correctly)
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public string Format(string plainText)
        {
            return Protect(plainText, null, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// A null input gives null, so absent values pass through both directions unchanged.
        /// </summary>
        public static string Protect(string plainText, string entropy = null, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (plainText == null) return null;
            byte[] rawData = Encoding.UTF8.GetBytes(plainText);
            // Null or empty entropy means none is used; Unprotect must be given the same entropy
            // and scope, or decryption fails.
            byte[] additionalEntropy = string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);
            byte[] encryptedData = ProtectedData.Protect(rawData, additionalEntropy, scope);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Parse method is used by the xml serializer, so it should not be removed even if it is not used by the code (otherwise encryption wont work correctly)
        /// </summary>
        /// <param name="encryptedText"></param>
        /// <returns></returns>
        public string Parse(string encryptedText)
        {
            return Unprotect(encryptedText, null, DataProtectionScope.CurrentUser);
        }

        public static string Unprotect(string encryptedText, string entropy = null, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (encryptedText == null) return null;

            // Text that is not valid Base64 throws a FormatException here, before any decryption
            // is tried.
            byte[] encryptedData = Convert.FromBase64String(encryptedText);

            byte[] additionalEntropy = string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);

            // A wrong user, entropy or scope makes this throw a CryptographicException.
            byte[] rawData = ProtectedData.Unprotect(encryptedData, additionalEntropy, scope);
            return Encoding.UTF8.GetString(rawData);
        }
    }
}
