/*
 * Builds the credentials for signed API requests. AuthData joins a card number, PIN and expiry and
 * passes them to SecureDecryptorDotNet, which RSA-encrypts them with a fixed public key and
 * returns Base64. AuthHeader supplies the per-request pieces: a Unix timestamp, a random nonce, an
 * Authorization value, and a Base64 hash over the HTTP verb, encoded URL, timestamp, nonce, client
 * id and secret. Most failures are caught and turn into empty strings. The enums pick the verb
 * text and the hash algorithm.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace PelsaZo
{
    public class AuthData
    {
        /// <summary>
        /// Returns an empty string when the PAN or PIN is null or empty, or when the call throws. A
        /// null expiry is formatted as empty text. For example, PAN "4000", PIN "1111" and expiry
        /// "2512" give "4000D1111D2512" before encryption. A failed encryption can still come back
        /// as "Unable to encrypt:" text, because RSAEncryptOrDecrypt catches its own exceptions.
        /// </summary>
        public static string GetAuthData(string cardPan, string cardPin, string expiry)
        {
            string authData = String.Empty;

            if (!String.IsNullOrEmpty(cardPan) && !String.IsNullOrEmpty(cardPin))
            {
                string data = String.Format("{0}D{1}D{2}", cardPan, cardPin, expiry);

                try
                {
                    authData = SecureDecryptorDotNet.RSAEncryptOrDecrypt(data);
                }
                catch
                {
                }
            }

            return authData;
        }
    }

    public class SecureDecryptorDotNet
    {
        static RSACryptoServiceProvider _rsa = null;
        static String _base64Encrypted;
        static RsaKeyParameters _rsaPublicParam;  

        /// <summary>
        /// Hex digits of the RSA modulus, parsed as base 16 wherever a key is built.
        /// </summary>
        const string _modulus = "009c7b3ba621a26c4b02f48cfc07ef6ee0aed8e12b4bd11c5cc0abf80d5206be69e1891e60fc88e2d565e2fabe4d0cf630e318a6c721c3ded718d0c530cdf050387ad0a30a336899bbda877d0ec7c7c3ffe693988bfae0ffbab71b25468c7814924f022cb5fda36e0d2c30a7161fa1c6fb5fbd7d05adbef7e68d48f8b6c5f511827c4b1c5ed15b6f20555affc4d0857ef7ab2b5c18ba22bea5d3a79bd1834badb5878d8c7a4b19da20c1f62340b1f7fbf01d2f2e97c9714a9df376ac0ea58072b2b77aeb7872b54a89667519de44d0fc73540beeaec4cb778a45eebfbefe2d817a8a8319b2bc6d9fa714f5289ec7c0dbc43496d71cf2a642cb679b0fc4072fd2cf";
        /// <summary>
        /// Hex 010001 is the common public exponent 65537.
        /// </summary>
        private const string _publicExponent = "010001";

        /// <summary>
        /// For encryption, the text is turned into UTF-8 bytes and a public-only key is built from
        /// the modulus and exponent constants. That key is imported into a new provider and the
        /// bytes are encrypted. The result is returned as Base64.
        /// </summary>
        internal static string RSAEncryptOrDecrypt(String data, bool encrypt = true)
        {
            string cardData = string.Empty;

            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(data);

            if (encrypt)
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    try
                    {
                        // encrypting data with the public key

                        BigInteger modulus = new BigInteger(_modulus, 16);
                        BigInteger exp = new BigInteger(_publicExponent, 16);
                        RsaKeyParameters rsaPublicParam = new RsaKeyParameters(false, modulus, exp);
                       
                        RSAParameters rsaParams = new RSAParameters();
                        // RSAParameters expects unsigned big-endian magnitudes. The signed form
                        // could carry an extra leading zero byte.
                        rsaParams.Modulus = rsaPublicParam.Modulus.ToByteArrayUnsigned();
                        rsaParams.Exponent = rsaPublicParam.Exponent.ToByteArrayUnsigned();
                       
                        rsa.ImportParameters(rsaParams);

                        // encrypt the data
                        byte[] encrypted = rsa.Encrypt(plainTextBytes, false);

                        // encoding the encrypted data in base 64
                        cardData = Convert.ToBase64String(encrypted);
                    }
                    catch (Exception ex)
                    {
                        // The exception text is returned in place of ciphertext, so callers get a
                        // non-empty string on failure.
                        cardData = "Unable to encrypt:" + ex;
                    }
                }
            }

            else
            {
                try
                {
                    BigInteger modulus = new BigInteger(_modulus, 16);
                    BigInteger exp = new BigInteger(_publicExponent, 16);
                    _rsaPublicParam = new RsaKeyParameters(false, modulus, exp);


                    RSAParameters rsaParams = new RSAParameters();
                    rsaParams.Modulus = _rsaPublicParam.Modulus.ToByteArrayUnsigned();
                    rsaParams.Exponent = _rsaPublicParam.Exponent.ToByteArrayUnsigned();

                    _rsa.ImportParameters(rsaParams);

                    Byte[] encryptedBytes = Convert.FromBase64String(_base64Encrypted);
                    Byte[] decryptedBytes = _rsa.Decrypt(encryptedBytes, true);

                    cardData = System.Text.Encoding.UTF8.GetString(decryptedBytes);

                }

                catch (Exception ex)
                {
                    _base64Encrypted = "Unable to decypt:" + ex;

                    cardData = _base64Encrypted;
                }

            }

            return cardData;
        }
    }

    public class AuthHeader
    {
        private static readonly DateTime Epoch = DateTime.UnixEpoch;

        public static string GetTimeStamp()
        {
            string timestamp = String.Empty;

            try
            {
                // Convert.ToInt64 rounds fractional seconds to the nearest whole number; for
                // example 1.5 becomes 2.
                timestamp = Convert.ToInt64((DateTime.UtcNow - Epoch).TotalSeconds).ToString();
            }
            catch
            { 
            }

            return timestamp;
        }

        public static string EncodeUrl(string url)
        {
            string encodedString = String.Empty;

            try
            {
                //replace occurrences of http: with https:
                url = url.Replace("http:", "https:");

                string escaped = HttpUtility.UrlEncode(url);

                // UrlEncode writes lowercase hex escapes, and spaces become '+'. The regex
                // uppercases only the %xx escapes.
                if (!String.IsNullOrEmpty(escaped)) encodedString = new System.Text.RegularExpressions.Regex("%[a-f0-9]{2}").Replace(escaped, m => m.Value.ToUpperInvariant());

            }
            catch 
            {
            }

            return encodedString;
        }

        public static string GetNonce()
        {
            // Uses the hyphenated 36-character GUID form, so each request gets a distinct value.
            return Guid.NewGuid().ToString();
        }

        public static string GetAuthorization(string clientId)
        {
            string authorization = String.Empty;

            try
            {
                // A null client id throws in GetBytes and yields an empty string.
                authorization = String.Format("InterswitchAuth {0}", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(clientId)));
            }
            catch
            {
            }

            return authorization;
        }

        public static string GetSignature(Http_Method httpMethod, string url, string timeStamp, string nonce, string clientId, string secret, SignatureMethod signatureMethod)
        {
            string signature = string.Empty;
            
            // The fields are joined with '&' in a fixed order, and the secret is hashed as plain
            // text rather than used as an HMAC key. An example is
            // "GET&https%3A%2F%2F...&1700000000&nonce&id&secret". Changing the order or separator
            // changes every signature.
            string signatureCipher = GetName(httpMethod) + "&" + EncodeUrl(url) + "&" + timeStamp + "&" + nonce + "&" + clientId + "&" + secret;

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(signatureCipher);

            HashAlgorithm hashingAlgorithm = null;

            switch (signatureMethod)
            {
                case SignatureMethod.SHA1:
                    hashingAlgorithm = new SHA1Managed();
                    break;

                case SignatureMethod.SHA256:
                    hashingAlgorithm = new SHA256Managed();
                    break;

                case SignatureMethod.SHA512:
                    hashingAlgorithm = new SHA512Managed();
                    break;

                // A value outside the enum leaves no algorithm chosen, so the method returns an
                // empty string.
                default:
                    break;
            }

            if (hashingAlgorithm != null) signature = Convert.ToBase64String(hashingAlgorithm.ComputeHash(bytes));

            return signature;
        }

        public static string GetName(Http_Method httpMethod)
        {
            // Enum.GetName returns null for undefined values, which concatenates as empty text in
            // the signature.
            return Enum.GetName(typeof(Http_Method), httpMethod);
        }

        public static string GetName(SignatureMethod signatureMethod)
        {
            return Enum.GetName(typeof(SignatureMethod), signatureMethod);
        }
    }

    class SecureData
    {
    
    }

    /// <summary>
    /// The signature uses the member names as text, so renaming a member changes every signature
    /// built with it.
    /// </summary>
    public enum Http_Method
    {
        GET,
        POST,
        PUT
    }

    /// <summary>
    /// Only these three members map to a hash in GetSignature.
    /// </summary>
    public enum SignatureMethod
    {
        SHA1,
        SHA256,
        SHA512
    }
}
