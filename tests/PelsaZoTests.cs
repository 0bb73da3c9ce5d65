/*
 * xUnit tests for the PelsaZo helpers: card-data encryption in AuthData, and the header values and
 * signatures from AuthHeader. Encrypted output is checked only by its decoded length and by
 * differing on every call, even under parallel use. Signatures are checked against fixed known
 * answers for each hash. The header test fixes the form of each value, including URL encoding that
 * rewrites http to https.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelsaZo;
using Xunit;

namespace Tests
{
    public class PelsaZoTests
    {
        [Fact]
        public void GetAuthData_EncryptsToOneKeyBlock()
        {
            var authData = AuthData.GetAuthData("5060990580000217499", "1111", "2004");

            // The Base64 result must decode to exactly 256 bytes.
            Assert.Equal(256, Convert.FromBase64String(authData).Length);
        }

        [Fact]
        public void GetAuthData_ParallelCalls_EachGetOwnKeyBlock()
        {
            var results = new string[200];
            // Two hundred concurrent calls on the same inputs must neither fail nor collide, so
            // identical input must still give a different ciphertext each time.
            Parallel.For(0, results.Length, i => results[i] = AuthData.GetAuthData("5060990580000217499", "1111", "2004"));

            Assert.All(results, r => Assert.Equal(256, Convert.FromBase64String(r).Length));
            Assert.Equal(results.Length, results.Distinct().Count());
        }

        [Theory]
        [InlineData(null, "1111")]
        [InlineData("5060990580000217499", "")]
        public void GetAuthData_BlankPanOrPin_GivesEmpty(string pan, string pin)
        {
            // A missing PAN or PIN yields an empty string rather than an exception.
            Assert.Equal("", AuthData.GetAuthData(pan, pin, "2004"));
        }

        [Theory]
        [InlineData(SignatureMethod.SHA1, "vbRJNb73frtd0ppDfaQz++6fAVo=")]
        [InlineData(SignatureMethod.SHA256, "2xQ+gqXqBuGdye+otc9cUHrWsrwd2QRE/QzGXlxPqwM=")]
        [InlineData(SignatureMethod.SHA512, "gOnzKuloY4JqUB+SaVb79EdWEIpuyNAek3v8CnjoNRedIg+MpZIs3vrCuPPBy+eshqqtsFfuLk/xkOtsV6wOyQ==")]
        public void GetSignature_MatchesKnownAnswer_ForHttpAndHttps(SignatureMethod method, string expected)
        {
            // A fixed timestamp and nonce make the output repeatable, and the http and https URLs
            // must match because encoding turns the scheme into https.
            Assert.Equal(expected, AuthHeader.GetSignature(Http_Method.GET, "http://example.com/a", "1700000000", "abc", "cid", "sec", method));
            Assert.Equal(expected, AuthHeader.GetSignature(Http_Method.GET, "https://example.com/a", "1700000000", "abc", "cid", "sec", method));
        }

        [Fact]
        public void HeaderValues_HaveTheirForms()
        {
            // Authorization is two space-separated parts, the second being the Base64 of the UTF-8
            // client id.
            var authorization = AuthHeader.GetAuthorization("cid").Split(' ');
            Assert.Equal(2, authorization.Length);
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("cid")), authorization[1]);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(long.Parse(AuthHeader.GetTimeStamp()), now - 5, now + 5);
            Assert.True(Guid.TryParse(AuthHeader.GetNonce(), out _));
            Assert.NotEqual(AuthHeader.GetNonce(), AuthHeader.GetNonce());
            // The scheme becomes https, reserved characters are percent-encoded and a space
            // becomes '+'.
            Assert.Equal("https%3A%2F%2Fexample.com%2Fa+b%3Fx%3D1", AuthHeader.EncodeUrl("http://example.com/a b?x=1"));
            Assert.Equal("POST", AuthHeader.GetName(Http_Method.POST));
            Assert.Equal("SHA512", AuthHeader.GetName(SignatureMethod.SHA512));
        }
    }
}
