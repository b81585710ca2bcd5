namespace NorraDor.Custom_Objects
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Triple DES with a caller-supplied key and IV and the provider's default mode and padding.
    /// Strings are encrypted from UTF-8 and returned as Base64.
    /// </summary>
    public class Encryption
    {
        private TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
        private UTF8Encoding utf8 = new UTF8Encoding();
        private Byte[] keyValue;
        private Byte[] iVValue;

        public Byte[] Key
        {
            get
            {
                return this.keyValue;
            }

            set
            {
                this.keyValue = value;
            }
        }

        public Byte[] iV
        {
            get
            {
                return this.iVValue;
            }

            set
            {
                this.iVValue = value;
            }
        }

        /// <summary>
        /// The key must be a valid Triple DES size (16 or 24 bytes) and the IV must be 8 bytes.
        /// Otherwise CreateEncryptor or CreateDecryptor throws on first use, not here.
        /// </summary>
        public Encryption(Byte[] key, Byte[] iV)
        {
            this.keyValue = key;
            this.iVValue = iV;
        }

        public Byte[] Decrypt(Byte[] bytes)
        {
            return this.Transform(bytes, this.des.CreateDecryptor(this.keyValue, this.iVValue));
        }

        public Byte[] Encrypt(Byte[] bytes)
        {
            return this.Transform(bytes, this.des.CreateEncryptor(this.keyValue, this.iVValue));
        }

        /// <summary>
        /// The input must be Base64, or FromBase64String throws FormatException. A wrong key
        /// usually surfaces as a CryptographicException from the padding check.
        /// </summary>
        public String Decrypt(String text)
        {
            Byte[] bytes = Convert.FromBase64String(text);
            Byte[] decrypt = this.Transform(bytes, this.des.CreateDecryptor(this.keyValue, this.iVValue));

            return this.utf8.GetString(decrypt);
        }

        public String Encrypt(String text)
        {
            Byte[] bytes = this.utf8.GetBytes(text);
            return Convert.ToBase64String(
                this.Transform(bytes, this.des.CreateEncryptor(this.keyValue, this.iVValue)));
        }

        private Byte[] Transform(Byte[] input, ICryptoTransform cryptoTransform)
        {
            // create the necessary streams
            MemoryStream memStream = new MemoryStream();
            CryptoStream cryptStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write);

            // transform the bytes as requested
            cryptStream.Write(input, 0, input.Length);
            // Without FlushFinalBlock the last padded block is never written, and decryption then
            // fails or comes out short.
            cryptStream.FlushFinalBlock();

            // Read the memory stream and convert it back into byte array
            memStream.Position = 0;
            // Length is read after the final block is flushed, so the buffer holds the complete
            // output.
            Byte[] result = new Byte[memStream.Length];
            memStream.Read(result, 0, result.Length);

            // close and release the streams
            memStream.Close();
            cryptStream.Close();

            // hand back the encrypted buffer
            return result;
        }
    }
}
