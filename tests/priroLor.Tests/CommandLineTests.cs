/*
 * Each bad command line gives its own status: no arguments, an address alone, an unknown request
 * letter, or an address that is not an IP.
 */
using Xunit;

namespace priroLor.Tests
{
    public class CommandLineTests
    {
        [Theory]
        [InlineData("no_args")]
        [InlineData("invalid_args", "127.0.0.1")]
        [InlineData("invalid_request", "127.0.0.1", "Q")]
        [InlineData("invalid_IP_addr", "abc", "R")]
        public void BadCommandLineGivesItsStatus(string status, params string[] args)
        {
            Assert.Equal(status, (string)Run.PriroLor(args)["status"]);
        }
    }
}
