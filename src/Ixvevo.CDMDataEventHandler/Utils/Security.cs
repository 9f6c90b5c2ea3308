using System;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace Ixvevo.CDMDataEventHandler.Utils
{
    static class Security
    {
        /// <summary>
        /// Decrypt data using specific Key 
        /// </summary>
        /// <param name="cipherText">Data which should be decrypted</param>
        /// <param name="key">Key value which should be used for decryption</param>
        /// <returns>Decrypted data</returns>
        public static string Decrypt(string cipherText, string key)
        {
            LoggerUtil.LogEntry();
            string decryptedText = string.Empty;
            try
            {
                IBuffer buffHash = GetHash(key);

                IBuffer buffCipherText = CryptographicBuffer.DecodeFromBase64String(cipherText);

                SymmetricKeyAlgorithmProvider objAlgProv = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesEcbPkcs7);
                CryptographicKey symKey = objAlgProv.CreateSymmetricKey(buffHash);

                IBuffer buffDecrypted = CryptographicEngine.Decrypt(symKey, buffCipherText, null);
                decryptedText = CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, buffDecrypted);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return decryptedText;
        }

        /// <summary>
        /// Get Hash data
        /// </summary>
        /// <param name="key">Key value which should be used for hash code generation</param>
        /// <returns>Hash code</returns>
        private static IBuffer GetHash(string key)
        {
            LoggerUtil.LogEntry();
            IBuffer buffUtf8Msg = CryptographicBuffer.ConvertStringToBinary(key, BinaryStringEncoding.Utf8);

            HashAlgorithmProvider objAlgProv = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256);

            IBuffer buffHash = objAlgProv.HashData(buffUtf8Msg);

            if (buffHash.Length != objAlgProv.HashLength)
            {
                LoggerUtil.LogInfo(String.Format("buffHash length and objAlgProv are not equal. buffHash.Length={0}, objAlgProv.HashLength={1}", buffHash.Length, objAlgProv.HashLength));
            }

            LoggerUtil.LogExit();
            return buffHash;
        }

        /// <summary>
        /// This method will be used in the CDM code base in case we need to encrypt anything
        /// </summary>
        /// <param name="toEncrypt"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encrypt(string toEncrypt, string key)
        {
            LoggerUtil.LogEntry();
            string encryptedText = string.Empty;
            try
            {
                IBuffer buffHash = GetHash(key);

                IBuffer buffClearText = CryptographicBuffer.ConvertStringToBinary(toEncrypt, BinaryStringEncoding.Utf8);

                SymmetricKeyAlgorithmProvider objAlgProv = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesEcbPkcs7);
                CryptographicKey symKey = objAlgProv.CreateSymmetricKey(buffHash);

                IBuffer buffEncrypted = CryptographicEngine.Encrypt(symKey, buffClearText, null);
                encryptedText = CryptographicBuffer.EncodeToBase64String(buffEncrypted);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return encryptedText;
        }
    }
}
