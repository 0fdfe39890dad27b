using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace ZALLATRA
{
    /// <summary>
    /// Encrypts and decrypts the agent's strings with one key: the installation key (master key),
    /// the per-agent "dynamic" key, the config file values and the client socket bodies.
    /// AES-256: the AES key is the SHA-256 of the key string (UTF-8), a random IV is drawn for every
    /// value and put in front of the cipher text, and the whole is base64.
    /// </summary>
    public class CryptUtil
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "CryptUtil";

        private const int IV_SIZE = 16;
        private const string KEY_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// One instance per key and mode, so callers may ask for it on every use.
        /// </summary>
        private static readonly Dictionary<string, CryptUtil> instances = new Dictionary<string, CryptUtil>();
        private static readonly object instancesLock = new object();

        /// <summary>
        /// Strict decoder: bytes that are not UTF-8 (a wrong key) fail instead of turning into
        /// replacement characters.
        /// </summary>
        private static readonly UTF8Encoding strictUtf8 = new UTF8Encoding(false, true);

        private readonly byte[] keyBytes;
        private readonly CipherMode cipherMode;

        private CryptUtil(string key, int mode)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                keyBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            cipherMode = (CipherMode)mode;
        }

        /// <summary>
        /// mode is the block cipher mode as System.Security.Cryptography.CipherMode numbers it;
        /// every caller passes 1, CBC.
        /// </summary>
        public static CryptUtil GetInstance(string key, int mode = 1)
        {
            string instanceKey = mode + ":" + key;
            lock (instancesLock)
            {
                CryptUtil cryptUtil;
                if (!instances.TryGetValue(instanceKey, out cryptUtil))
                {
                    cryptUtil = new CryptUtil(key, mode);
                    instances.Add(instanceKey, cryptUtil);
                }
                return cryptUtil;
            }
        }

        /// <summary>
        /// A random key of the given length from letters and digits, e.g. the per-agent dynamic key
        /// made at registration.
        /// </summary>
        public static string GenerateNewKey(int length)
        {
            string methodName = className + ".GenerateNewKey";
            logger.Entry(methodName);
            StringBuilder key = new StringBuilder(length);
            // Bytes at or above the largest multiple of the alphabet size are drawn again, so every
            // character is equally likely.
            int limit = 256 - (256 % KEY_CHARACTERS.Length);
            byte[] buffer = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (key.Length < length)
                {
                    rng.GetBytes(buffer);
                    if (buffer[0] < limit)
                    {
                        key.Append(KEY_CHARACTERS[buffer[0] % KEY_CHARACTERS.Length]);
                    }
                }
            }
            return key.ToString();
        }

        /// <summary>
        /// A null text is encrypted as the empty text.
        /// </summary>
        public string encrypt(string plainText)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    byte[] output = new byte[IV_SIZE + cipherBytes.Length];
                    Array.Copy(aes.IV, 0, output, 0, IV_SIZE);
                    Array.Copy(cipherBytes, 0, output, IV_SIZE, cipherBytes.Length);
                    return Convert.ToBase64String(output);
                }
            }
        }

        /// <summary>
        /// Returns the empty string when the text is empty, is not one of this key's values or was
        /// made with another key, so a wrong installation key splits into too few fields and a NULL
        /// column reads as empty.
        /// </summary>
        public string decrypt(string cipherText)
        {
            string plainText;
            if (TryDecrypt(cipherText, out plainText))
            {
                return plainText;
            }
            if (cipherText.IsNonNullNonEmpty())
            {
                logger.Error(className + ".decrypt", "The value could not be decrypted with this key.");
            }
            return string.Empty;
        }

        /// <summary>
        /// Like decrypt, but tells a failure apart from an encrypted empty text.
        /// </summary>
        internal bool TryDecrypt(string cipherText, out string plainText)
        {
            plainText = null;
            if (cipherText.IsNullOrEmpty())
            {
                return false;
            }
            try
            {
                byte[] input = Convert.FromBase64String(cipherText);
                if (input.Length < 2 * IV_SIZE || input.Length % IV_SIZE != 0)
                {
                    return false;
                }
                byte[] iv = new byte[IV_SIZE];
                Array.Copy(input, 0, iv, 0, IV_SIZE);
                using (Aes aes = CreateAes())
                {
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plainBytes = decryptor.TransformFinalBlock(input, IV_SIZE, input.Length - IV_SIZE);
                        plainText = strictUtf8.GetString(plainBytes);
                        return true;
                    }
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                // DecoderFallbackException (not UTF-8) derives from ArgumentException.
                return false;
            }
        }

        private Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Key = keyBytes;
            aes.Mode = cipherMode;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
