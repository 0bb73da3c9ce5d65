/*
 * Console demo that runs both signing libraries against one sample payments URL and prints what
 * they produce. It first builds a full signed request through ElmevioRequestAuth. It then calls
 * the PelsaZo helpers one at a time, reusing a single timestamp and nonce so the signatures
 * printed for each SignatureMethod differ only by hash.
 */
using System;
using System.Net.Http;
using JalroNia;
using PelsaZo;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            const string url = "http://example.com/api/v1/payments";

            Console.WriteLine("Signed request:");
            // A null content type leaves Accept to the library's default, and "extra" is signed
            // after the secret.
            var request = ElmevioRequestAuth.GenerateAuthHeaders(url, HttpMethod.Post, "sample-client", "sample-secret", null, "extra");
            Console.WriteLine("  " + request.Method + " " + request.RequestUri);
            foreach (var header in request.Headers)
                Console.WriteLine("  " + header.Key + ": " + string.Join(", ", header.Value));

            Console.WriteLine("Card data: " + AuthData.GetAuthData("5060990580000217499", "1111", "2004"));

            // Taken once and reused below, because each call gives a fresh value.
            var timeStamp = AuthHeader.GetTimeStamp();
            var nonce = AuthHeader.GetNonce();
            Console.WriteLine("Header values:");
            Console.WriteLine("  Authorization: " + AuthHeader.GetAuthorization("sample-client"));
            Console.WriteLine("  timestamp: " + timeStamp);
            Console.WriteLine("  nonce: " + nonce);
            Console.WriteLine("  encoded url: " + AuthHeader.EncodeUrl(url));
            Console.WriteLine("  method name: " + AuthHeader.GetName(Http_Method.POST));
            foreach (SignatureMethod method in Enum.GetValues(typeof(SignatureMethod)))
                Console.WriteLine("  signature " + AuthHeader.GetName(method) + ": "
                    + AuthHeader.GetSignature(Http_Method.POST, url, timeStamp, nonce, "sample-client", "sample-secret", method));
        }
    }
}
