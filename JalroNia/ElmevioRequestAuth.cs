/*
 * Builds an outgoing HttpRequestMessage that carries signed authentication headers.
 * GenerateAuthHeaders checks its inputs, takes a Unix-seconds timestamp and a new GUID nonce, and
 * passes both to GenerateSignature. GenerateSignature joins the request parts and the secret with
 * "&", hashes the result with SHA-256 and Base64-encodes it. The timestamp and nonce used for
 * signing are also sent as headers, so the receiver can rebuild the same string.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace JalroNia
{
    public class ElmevioRequestAuth
    {
        private static readonly DateTime Epoch = DateTime.UnixEpoch;

        /// <summary>
        /// Generates the authentication headers required for making requests to the marketplace
        /// </summary>
        /// <param name="url">Request Url</param>
        /// <param name="httpMethod">HTTPMethod</param>
        /// <param name="clientId">Client Id</param>
        /// <param name="sharedSecretKey">Secret Key</param>
        /// <param name="contentType">Content type</param>
        /// <param name="signatureParams">Parameters from the request that will be added to the string that'll be hashed to generate the signature</param>
        public static HttpRequestMessage GenerateAuthHeaders(string url, HttpMethod httpMethod,
            string clientId, string sharedSecretKey, string contentType, params string[] signatureParams)
        {
            if (string.IsNullOrWhiteSpace(url)) throw new ArgumentException("url cannot be null or whitespace", "url");
            if (httpMethod == null) throw new ArgumentException("httpMethod cannot be null", "httpMethod");
            if (string.IsNullOrWhiteSpace(clientId)) throw new ArgumentException("clientId cannot be null or whitespace", "clientId");
            if (string.IsNullOrWhiteSpace(sharedSecretKey)) throw new ArgumentException("sharedSecretKey cannot be null or whitespace", "sharedSecretKey");

            // The timestamp and nonce are computed once and reused for both the signature and the
            // headers; producing them again later would make the headers disagree with the signed
            // values.
            var timestamp = GetTimeStamp();
            var nonce = Guid.NewGuid().ToString();
            var authKey = GenerateSignature(url, httpMethod, clientId, sharedSecretKey, timestamp, nonce, signatureParams);

            // The Authorization value is a fixed scheme word followed by the Base64 of the UTF-8
            // client id; the shared secret only ever enters the hash.
            var authInfo = string.Format("InterswitchAuth {0}", Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId)));
            var requestMessage = new HttpRequestMessage(httpMethod, url);
            // A null or whitespace contentType is not rejected above; it falls back to
            // application/json.
            requestMessage.Headers.Accept.Add(string.IsNullOrWhiteSpace(contentType)
                ? new MediaTypeWithQualityHeaderValue("application/json")
                : new MediaTypeWithQualityHeaderValue(contentType));

            requestMessage.Headers.Add("Authorization", authInfo);
            // Invariant culture keeps the seconds value as plain digits whatever the thread
            // culture.
            requestMessage.Headers.Add("timestamp", timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture));
            requestMessage.Headers.Add("nonce", nonce);
            requestMessage.Headers.Add("signature", authKey);
            requestMessage.Headers.Add("signaturemethod", "SHA256");

            return requestMessage;
        }

        private static string GenerateSignature(string url, HttpMethod httpMethod, 
            string clientId, string sharedSecretKey, 
            long timestamp, string nonce,params string[] signatureParams)
        {
            // lets switch to https in case they forget to switch to https to get a valid signature
            url = url.Replace("http:", "https:");
            var urlEncodedRequest = UrlEncodeData(url);

            var signatureCipher = string.Concat(
                httpMethod, "&",
                urlEncodedRequest, "&",
                timestamp, "&",
                nonce, "&",
                clientId, "&",
                sharedSecretKey);

            HashAlgorithm hasher = new SHA256Managed();
            if (signatureParams != null && signatureParams.Any())
            {
                // Each extra parameter is appended in the order given, with a leading "&", so
                // ("10", "NGN") adds "&10&NGN"; callers must pass them in the order the receiver
                // expects.
                signatureCipher = signatureParams.Aggregate(signatureCipher, 
                    (current, param) => current + string.Format("&{0}", param));
            }

            var dataToHash = Encoding.UTF8.GetBytes(signatureCipher);
            return Convert.ToBase64String(hasher.ComputeHash(dataToHash));
        }

        private static long GetTimeStamp()
        {
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole second instead of
            // truncating them.
            return Convert.ToInt64((DateTime.UtcNow - Epoch).TotalSeconds);
        }

        private static string UrlEncodeData(string data)
        {
            var urlEncoded = (HttpUtility.UrlEncode(data));
            // HttpUtility.UrlEncode returns null for null input, so an empty string is returned in
            // that case.
            if (string.IsNullOrWhiteSpace(urlEncoded)) return "";
            // HttpUtility.UrlEncode emits lower-case hex such as "%3a"; this pattern finds each
            // escape and upper-cases it, leaving digit-only escapes like "%20" unchanged.
            var regex = new Regex("%[a-f0-9]{2}");
            return regex.Replace(urlEncoded, m => m.Value.ToUpperInvariant());
        }
    }
}
