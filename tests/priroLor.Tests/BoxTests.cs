using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace priroLor.Tests
{
    // One class, so that no two of these tests use the box port at once.
    public class BoxTests
    {
        // Runs priroLor with the request against the box stand-in of stubs/box, started with these
        // readings, and gives back what the stand-in printed too.
        static JObject RunAgainstBox(string request, out string boxPrinted, params string[] readings)
        {
            Process box = Run.Start("box", readings);
            box.StandardOutput.ReadLine();
            try
            {
                return Run.PriroLor("127.0.0.1", request);
            }
            finally
            {
                box.Kill();
                boxPrinted = box.StandardOutput.ReadToEnd();
                box.WaitForExit();
                box.Dispose();
            }
        }

        [Fact]
        public void ReadPrintsTheRecordScaled()
        {
            // Readings go in as raw integers: pH 725 is expected back as 7.25, EC 150 as 1.5 and
            // WT 253 as 25.3, Light 30100 stays unscaled, and wifiSignal 67 comes back negated as
            // -67.
            JObject result = RunAgainstBox("R", out _, "serial=123456", "firmware=42", "pH=725", "EC=150", "WT=253",
                "AT=221", "AH=655", "LS=30100", "secFromBoot=3600", "IP=192.168.1.50", "writes=9", "wifiSignal=67", "SSID=MyNet");

            Assert.Equal("OK", (string)result["status"]);
            Assert.Equal(1.5, (double)result["EC"], 3);
            Assert.Equal(7.25, (double)result["pH"], 3);
            Assert.Equal(25.3, (double)result["waterTemp"], 3);
            Assert.Equal(22.1, (double)result["airTemp"], 3);
            Assert.Equal(65.5, (double)result["humidity"], 3);
            Assert.Equal(30100, (double)result["Light"]);
            Assert.Equal(-67, (long)result["wifiSignal"]);
            Assert.Equal("MyNet", (string)result["wifiSSID"]);
            Assert.Equal(123456, (long)result["serial"]);
            Assert.Equal(42, (long)result["firmware"]);
            Assert.Equal(3600, (long)result["timeFromBoot"]);
            Assert.Equal("192.168.1.50", (string)result["IPaddr"]);
        }

        [Fact]
        public void RebootSendsTheCommandToTheBox()
        {
            string boxPrinted;
            // Request "Z" is expected to reach the box as the reboot command "*@".
            JObject result = RunAgainstBox("Z", out boxPrinted);

            Assert.Equal("OK", (string)result["status"]);
            Assert.Contains("received *@", boxPrinted);
        }

        [Fact]
        public void ReadAnsweredWithAnErrorPrintsItsCode()
        {
            JObject result = RunAgainstBox("R", out _, "err=9");

            Assert.Equal("error", (string)result["status"]);
            // The char '9' converts to long, so the expected ERR_code is its character value, 57.
            Assert.Equal('9', (long)result["ERR_code"]);
        }

        [Theory]
        [InlineData("R")]
        [InlineData("Z")]
        public void RequestWithNothingListeningIsUnreachable(string request)
        {
            // With no listener on the box port, the connection fails outright.
            Assert.Equal("unreachable", (string)Run.PriroLor("127.0.0.1", request)["status"]);
        }

        // A listener that stays silent, or one that reads the request and closes the connection.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadFromAListenerThatSendsNoRecordIsNoAnswer(bool closes)
        {
            var listener = new TcpListener(IPAddress.Loopback, Common._BOX_PORT);
            listener.Start();
            if (closes)
            {
                // This accepted connection reads at most two bytes of the request and then closes
                // without answering. When closes is false, nothing accepts, but the connection
                // still completes in the listener's queue and stays silent.
                listener.AcceptSocketAsync().ContinueWith(accepted =>
                {
                    accepted.Result.Receive(new byte[2]);
                    accepted.Result.Close();
                });
            }
            try
            {
                Assert.Equal("no_answer", (string)Run.PriroLor("127.0.0.1", "R")["status"]);
            }
            finally
            {
                // Stopping frees the box port for the next test.
                listener.Stop();
            }
        }
    }
}
