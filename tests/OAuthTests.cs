/*
 * Runs OAuth2RequestSigner and OAuthManager against a TokenServiceStandIn on a free loopback port.
 * The tests check the Authorization header set on RequestMetadata and how often a token is reused.
 * They also check the error response returned for a wrong secret.
 */
using System.Net;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Stubs;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    public class OAuthTests
    {
        [Theory]
        [InlineData(3600, 1)]
        [InlineData(59, 2)]
        public async Task SignerSetsABearerTokenAndReusesItUntilAMinuteBeforeItExpires(int lifetimeSeconds, int issuedTokens)
        {
            var prefix = LocalServer.FreePrefix();
            using (var service = new TokenServiceStandIn(prefix, "client", "secret", lifetimeSeconds))
            {
                var signer = new OAuth2RequestSigner(prefix);
                var credentials = new FixedCredentials("client", "secret");
                var first = new RequestMetadata();
                var second = new RequestMetadata();

                await signer.SignAsync(first, null, credentials);
                await signer.SignAsync(second, null, credentials);

                Assert.Matches("^Bearer [0-9a-f]{32}$", first.Headers["Authorization"]);
                // The two headers match exactly when only one token was issued.
                Assert.Equal(issuedTokens == 1, first.Headers["Authorization"] == second.Headers["Authorization"]);
                Assert.Equal(issuedTokens, service.IssuedTokens);
            }
        }

        [Fact]
        public async Task WrongSecretGivesTheErrorResponse()
        {
            var prefix = LocalServer.FreePrefix();
            using (var service = new TokenServiceStandIn(prefix, "client", "secret", 3600))
            {
                // A rejected secret gives a response with status 401 and a parsed error body
                // rather than an exception, and no token is issued.
                var response = await new OAuthManager(prefix, "client", "wrong").GetOAuth2AccessToken();

                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Null(response.AccessToken);
                Assert.Equal("AUTH-001", response.ErrorResponse.ErrorCode);
                Assert.Equal("The client id or secret is not valid.", response.ErrorResponse.UserMessage);
                Assert.Equal("/authentication/v1/authenticate", response.ErrorResponse.MoreInfo);
                Assert.Equal(0, service.IssuedTokens);
            }
        }
    }
}
