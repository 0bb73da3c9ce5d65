/*
 * xUnit tests that pin down the request ElmevioRequestAuth.GenerateAuthHeaders builds and check
 * that it agrees with the PelsaZo AuthHeader helpers. They check the method, URI, Accept header
 * and each signing header. They recompute the signature both through AuthHeader.GetSignature and
 * by hand as SHA256 over the '&'-joined fields. They also check the parameter name reported for
 * each missing input, and compare time-based values within five seconds of now rather than
 * exactly.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using JalroNia;
using PelsaZo;
using Xunit;

namespace Tests
{
    public class ElmevioRequestAuthTests
    {
        /// <summary>
        /// GetValues throws if the header is absent and Single() throws if it repeats, so each
        /// signing header must appear exactly once.
        /// </summary>
        private static string Header(HttpRequestMessage request, string name)
        {
            return request.Headers.GetValues(name).Single();
        }

        [Fact]
        public void GenerateAuthHeaders_BuildsSignedRequest()
        {
            var request = ElmevioRequestAuth.GenerateAuthHeaders("http://example.com/a", HttpMethod.Get, "cid", "sec", "text/plain");

            Assert.Equal(HttpMethod.Get, request.Method);
            Assert.Equal(new Uri("http://example.com/a"), request.RequestUri);
            Assert.Equal("text/plain", request.Headers.Accept.Single().MediaType);
            Assert.Equal(AuthHeader.GetAuthorization("cid"), Header(request, "Authorization"));
            Assert.Equal("SHA256", Header(request, "signaturemethod"));
            // The request's own timestamp and nonce are read back so the signature can be
            // recomputed from them.
            var timestamp = Header(request, "timestamp");
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(long.Parse(timestamp), now - 5, now + 5);
            var nonce = Header(request, "nonce");
            Assert.True(Guid.TryParse(nonce, out _));
            // One signature under two names: the https form signed by the other part must match.
            Assert.Equal(AuthHeader.GetSignature(Http_Method.GET, "https://example.com/a", timestamp, nonce, "cid", "sec", SignatureMethod.SHA256),
                Header(request, "signature"));
        }

        [Fact]
        public void GenerateAuthHeaders_BlankContentType_AcceptsJson()
        {
            // A whitespace-only content type counts as blank, so Accept falls back to
            // application/json.
            var request = ElmevioRequestAuth.GenerateAuthHeaders("https://example.com/a", HttpMethod.Post, "cid", "sec", " ");

            Assert.Equal("application/json", request.Headers.Accept.Single().MediaType);
        }

        [Fact]
        public void GenerateAuthHeaders_SignatureParams_AppendedInOrder()
        {
            var request = ElmevioRequestAuth.GenerateAuthHeaders("https://example.com/a", HttpMethod.Post, "cid", "sec", null, "a", "b");

            // Expected plaintext order is method, encoded URL, timestamp, nonce, client id,
            // secret, then the extra parameters in call order, e.g. POST&…&cid&sec&a&b.
            var cipher = string.Join("&", "POST", AuthHeader.EncodeUrl("https://example.com/a"),
                Header(request, "timestamp"), Header(request, "nonce"), "cid", "sec", "a", "b");
            Assert.Equal(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(cipher))), Header(request, "signature"));
        }

        [Theory]
        [InlineData(" ", "GET", "cid", "sec", "url")]
        [InlineData("https://example.com/a", null, "cid", "sec", "httpMethod")]
        [InlineData("https://example.com/a", "GET", "", "sec", "clientId")]
        [InlineData("https://example.com/a", "GET", "cid", null, "sharedSecretKey")]
        public void GenerateAuthHeaders_MissingArgument_Throws(string url, string method, string clientId, string secret, string paramName)
        {
            // A null method string gives a null HttpMethod, so the library's own check for that
            // argument is what gets tested.
            var httpMethod = method == null ? null : new HttpMethod(method);

            var error = Assert.Throws<ArgumentException>(() =>
                ElmevioRequestAuth.GenerateAuthHeaders(url, httpMethod, clientId, secret, null));
            // ParamName shows which check fired, and empty or whitespace strings count as missing
            // just as null does.
            Assert.Equal(paramName, error.ParamName);
        }
    }
}
