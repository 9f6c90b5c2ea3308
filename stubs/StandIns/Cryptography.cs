// Stand-in for the Windows Runtime crypto (Windows.Security.Cryptography, .Core and
// Windows.Storage.Streams.IBuffer), which exists only on Windows: only what the program calls,
// handing on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public readonly byte[] Bytes;
        public ByteBuffer(byte[] bytes) { Bytes = bytes; }
        public uint Length { get { return (uint)Bytes.Length; } }
        /// <summary>
        /// Unlike Windows, where any IBuffer works, a buffer not made by this stub fails this cast
        /// with an InvalidCastException.
        /// </summary>
        public static byte[] Of(IBuffer buffer) { return ((ByteBuffer)buffer).Bytes; }
    }
}

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding { Utf8 }

    public static class CryptographicBuffer
    {
        public static IBuffer DecodeFromBase64String(string value) { return new ByteBuffer(Convert.FromBase64String(value)); }
        public static string EncodeToBase64String(IBuffer buffer) { return Convert.ToBase64String(ByteBuffer.Of(buffer)); }
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding) { return new ByteBuffer(Encoding.UTF8.GetBytes(value)); }
        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer) { return Encoding.UTF8.GetString(ByteBuffer.Of(buffer)); }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class SymmetricAlgorithmNames
    {
        public static string AesEcbPkcs7 { get { return "AES_ECB_PKCS7"; } }
    }

    public static class HashAlgorithmNames
    {
        public static string Sha256 { get { return "SHA256"; } }
    }

    public sealed class CryptographicKey
    {
        internal readonly byte[] Key;
        internal CryptographicKey(byte[] key) { Key = key; }
    }

    public sealed class SymmetricKeyAlgorithmProvider
    {
        public static SymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Only AES_ECB_PKCS7 opens here. Windows also opens its other symmetric algorithm
            // names, which throw in this stub.
            if (algorithm != SymmetricAlgorithmNames.AesEcbPkcs7) { throw new ArgumentException("Unknown algorithm " + algorithm); }
            return new SymmetricKeyAlgorithmProvider();
        }

        public CryptographicKey CreateSymmetricKey(IBuffer keyMaterial) { return new CryptographicKey(ByteBuffer.Of(keyMaterial)); }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Encrypt(CryptographicKey key, IBuffer data, IBuffer iv) { return Transform(key, data, true); }
        public static IBuffer Decrypt(CryptographicKey key, IBuffer data, IBuffer iv) { return Transform(key, data, false); }

        private static IBuffer Transform(CryptographicKey key, IBuffer data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key.Key;
                byte[] bytes = ByteBuffer.Of(data);
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return new ByteBuffer(transform.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
        }
    }

    public sealed class HashAlgorithmProvider
    {
        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Likewise only SHA256 opens, whereas Windows also accepts other hash names.
            if (algorithm != HashAlgorithmNames.Sha256) { throw new ArgumentException("Unknown algorithm " + algorithm); }
            return new HashAlgorithmProvider();
        }

        public uint HashLength { get { return 32; } }

        public IBuffer HashData(IBuffer data)
        {
            using (SHA256 sha = SHA256.Create()) { return new ByteBuffer(sha.ComputeHash(ByteBuffer.Of(data))); }
        }
    }
}
