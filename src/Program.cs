/*
 * Queries a networked box over TCP from the command line and prints one JSON object describing the
 * outcome to standard output. Main parses an IP address and a one-letter request. It opens the
 * link through connectToBox, which also starts the listener thread, and then sends a command
 * through sendToBox. The listener thread reads length-prefixed frames and passes results back
 * through the static fields okRcvd, errRcvd, ERR_code and CurrDev, which Main polls. Either thread
 * can end the session through disconnect, which clears the shared socket.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace priroLor
{
    class Program
    {
        /// <summary>
        /// Set only by the listener thread, and Main polls them to learn when a reply has arrived.
        /// Nothing resets them, so they hold for a single request per run.
        /// </summary>
        public static bool okRcvd = false;
        public static bool errRcvd = false;
        public static uint ERR_code = 0;

        public static IPAddress IPaddr;
        public static Socket socket;
        /// <summary>
        /// Stays null until a '*d' frame with at least 40 payload bytes is parsed. Main reports
        /// null as no_answer.
        /// </summary>
        public static Device CurrDev;
        public static Thread connThread;

        static void Main(string[] args)
        {
            //number of arguments must be no less than 2
            dynamic result = new JObject();

            // With no arguments the status is no_args, and with exactly one it is invalid_args.
            if (args.Length > 0)
            {
                if (args.Length < 2)
                {
                    result.status = "invalid_args";
                }
                else
                {
                    //first argument - IP address
                    try
                    {
                        // A parse failure prints its result and returns at once, skipping the
                        // shared output at the end of Main.
                        IPaddr = IPAddress.Parse(args[0]);
                    }
                    catch (Exception)
                    {
                        result.status = "invalid_IP_addr";
                        Console.WriteLine(JsonConvert.SerializeObject(result));
                        return;
                    }

                    //processing request
                    switch (args[1])
                    {
                        case "R":
                            //connecting to box
                            connectToBox();

                            // connectToBox swallows its exceptions, so success is judged only by
                            // socket.Connected after this pause.
                            Thread.Sleep(300);

                            if (socket != null && socket.Connected)
                            {
                                //asking for record

                                askForRecord();

                                // i counts only slept milliseconds, so the limit is reached after
                                // 401 polls, and time spent outside Sleep is not counted. The loop
                                // also ends once the listener has dropped the connection (socket
                                // null or not connected).
                                int i = 0;
                                while (!(okRcvd || errRcvd || socket?.Connected != true))
                                {
                                    Thread.Sleep(10);
                                    i += 10;

                                    //if 4 sec passed and no data - report and exit
                                    if (i > 4000)
                                    {
                                        disconnect();
                                        result.status = "no_answer";
                                        Console.WriteLine(JsonConvert.SerializeObject(result));
                                        return;
                                    }
                                }

                                Thread.Sleep(300);
                                disconnect();

                                // An error frame takes precedence even if a data frame was also
                                // received.
                                if (errRcvd)
                                {
                                    result.status = "error";
                                    result.ERR_code = ERR_code;
                                    break;
                                }

                                //the box closed the link or answered without a record
                                if (CurrDev == null)
                                {
                                    result.status = "no_answer";
                                    break;
                                }

                                result.status = "OK";

                                // Raw readings are integers scaled by the box: EC and pH in
                                // hundredths, temperatures and humidity in tenths. For example, a
                                // raw pH of 652 gives 6.52 and a raw water temperature of 215
                                // gives 21.5.
                                result.EC = (float)CurrDev.EC / 100;
                                result.pH = (float)CurrDev.pH / 100;
                                result.waterTemp = (float)CurrDev.WT / 10;
                                result.airTemp = (float)CurrDev.AT / 10;
                                result.humidity = (float)CurrDev.AH / 10;
                                result.Light = (float)CurrDev.LS;
                                // The byte arrives unsigned and is negated here, so a stored 67 is
                                // reported as -67.
                                result.wifiSignal = -CurrDev.wifiSig;
                                result.wifiSSID = CurrDev.wifiSSID;
                                result.serial = CurrDev.serial;
                                result.firmware = CurrDev.firmware;
                                result.timeFromBoot = CurrDev.timeFromBoot;
                                result.IPaddr = CurrDev.IPaddr.ToString();
                            }
                            else
                            {
                                result.status = "unreachable";
                            }

                            break;

                        // No reply is read for this request. OK is reported whenever the socket
                        // was connected after the first pause, and the 2 s wait is the only delay
                        // before disconnecting.
                        case "Z":
                            //connecting to box
                            connectToBox();

                            Thread.Sleep(300);

                            if (socket == null || !socket.Connected)
                            {
                                result.status = "unreachable";
                                break;
                            }

                            sendToBox("*@");
                            Thread.Sleep(2000);

                            disconnect();

                            result.status = "OK";
                            break;

                        default:
                            result.status = "invalid_request";
                            break;
                    }
                }
            }
            else
            {
                result.status = "no_args"; 
            }

            //output result
            Console.WriteLine(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// Called both from Main and by the listener thread when it exits. All exceptions are
        /// ignored, and the socket is set to null so later checks see no connection.
        /// </summary>
        public static void disconnect()
        {
            if (socket != null)
            {
                try
                {
                    if (socket.Connected)
                    {
                        socket.Disconnect(false);
                    }

                    if (socket != null)
                    {
                        socket.Close();
                        socket.Dispose();
                        socket = null;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Replaces any existing socket with a new IPv4 TCP connection to Common._BOX_PORT. A new
        /// listener thread starts only after Connect succeeds. Failures are swallowed and leave
        /// either null or an unconnected socket, which callers detect through socket.Connected.
        /// </summary>
        public static void connectToBox()
        {
            try
            {
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }

                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                {
                    ReceiveBufferSize = 8192,
                    SendBufferSize = 8192
                };

                // The listener overrides this timeout before its first read.
                socket.ReceiveTimeout = 5000;

                socket.Connect(IPaddr, Common._BOX_PORT);

                connThread = new Thread(listener);
                connThread.Start();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The reply is not returned here; listener handles it asynchronously and sets the shared
        /// fields.
        /// </summary>
        public static void askForRecord()
        {
            byte[] cmd = new byte[2];
            cmd[0] = 0x2A;//*
            cmd[1] = 0x52;//R

            sendToBox(cmd);
        }


        /// <summary>
        /// Each frame begins with two bytes giving its total length, header included, decoded by
        /// BitConverter in machine byte order. For example, a header of 0x2C,0x00 read
        /// little-endian gives 44, so 42 payload bytes follow. A closed connection, a timeout, a
        /// bad length or an empty payload ends the loop and disconnects.
        /// </summary>
        public static void listener()
        {                     
            byte[] rcvBuf = new byte[8192];
            byte[] tmpBuf = new byte[8192];
            byte[] cleanBuf;

            int recv = 0;
            UInt16 len = 0;

            while (true)
            {
                if (socket != null && socket.Connected)
                {
                    string msg;

                    try
                    {
                        // The first read of a frame may wait up to 300 s, while reads that
                        // complete a partial frame use a 5 s limit.
                        socket.ReceiveTimeout = 300000;
                        recv = socket.Receive(tmpBuf);

                        if (recv == 0)
                        {
                            break;
                        }

                        len = BitConverter.ToUInt16(tmpBuf, 0);

                        // Rejects lengths too short to hold the header or too large for rcvBuf.
                        if (len < 2 || len > rcvBuf.Length)
                        {
                            break;
                        }

                        Array.Copy(tmpBuf, rcvBuf, recv);

                        int n = 0;
                        // Reads until the declared length is reached. A read returning 0 bytes
                        // means the peer closed, and it is turned into an exception so the catch
                        // below ends the loop. Bytes past len in the last read are copied but
                        // never parsed.
                        while (recv < len)
                        {
                            socket.ReceiveTimeout = 5000;

                            n = recv;
                            // The requested count is bounded by the space left in rcvBuf, so
                            // copying at offset n stays inside it.
                            recv += socket.Receive(tmpBuf, 0, rcvBuf.Length - recv, SocketFlags.None);
                            if (recv == n)
                            {
                                throw new SocketException((int)SocketError.ConnectionReset);
                            }
                            Array.Copy(tmpBuf, 0, rcvBuf, n, recv - n);
                        }

                        socket.ReceiveTimeout = 300000;

                        // Strips the header. A frame of exactly 2 bytes leaves len at 0 and ends
                        // the loop below.
                        len -= 2;

                        cleanBuf = new byte[len];
                        Array.Copy(rcvBuf, 2, cleanBuf, 0, len);
                    }
                    catch (Exception)
                    {
                        //timeout
                        break;
                    }

                    if (len > 0)
                    {
                        try
                        {
                            msg = Encoding.ASCII.GetString(cleanBuf);
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        if (String.IsNullOrEmpty(msg))
                        {
                            break;
                        }

                        // A frame is '*' followed by a type letter. Other payloads are ignored and
                        // reading continues.
                        if (msg.Length > 1 && msg[0] == '*')
                        {
                            switch (msg[1])
                            {
                                //data packet
                                case 'd':
                                    // Shorter data frames are skipped without touching CurrDev or
                                    // okRcvd. Field offsets come from Common.dataBox, and the IP
                                    // address is taken from payload bytes 30 to 33 in wire order.
                                    if (cleanBuf.Length < 40)
                                    {
                                        break;
                                    }

                                    CurrDev = new Device();

                                    CurrDev.serial = BitConverter.ToUInt32(cleanBuf, (int)Common.dataBox.serial);
                                    CurrDev.firmware = BitConverter.ToUInt32(cleanBuf, (int)Common.dataBox.firmware);
                                    CurrDev.pH = BitConverter.ToUInt16(cleanBuf, (int)Common.dataBox.pH);
                                    CurrDev.EC = BitConverter.ToUInt16(cleanBuf, (int)Common.dataBox.EC);
                                    CurrDev.AT = BitConverter.ToUInt16(cleanBuf, (int)Common.dataBox.AT);
                                    CurrDev.AH = BitConverter.ToUInt16(cleanBuf, (int)Common.dataBox.AH);
                                    CurrDev.WT = BitConverter.ToUInt16(cleanBuf, (int)Common.dataBox.WT);
                                    CurrDev.LS = BitConverter.ToUInt16(cleanBuf, (int)Common.dataBox.LS);
                                    CurrDev.timeFromBoot = BitConverter.ToUInt32(cleanBuf, (int)Common.dataBox.secFromBoot);
                                    CurrDev.IPaddr = new IPAddress(new byte[]{ cleanBuf[30], cleanBuf[31], cleanBuf[32], cleanBuf[33] });
                                    CurrDev.writes = BitConverter.ToUInt32(cleanBuf, (int)Common.dataBox.writes);

                                    //WiFi SSID
                                    string ssid = "";
                                    // The SSID runs from its offset to the first
                                    // Common.WDGSEPARATOR byte, or to the end of the payload when
                                    // no separator is present. Each byte becomes one char.
                                    for (int p = (int)Common.dataBox.SSID; p < cleanBuf.Length && cleanBuf[p] != Common.WDGSEPARATOR; p++)
                                    {
                                        ssid += (char)cleanBuf[p];
                                    }
                                    CurrDev.wifiSSID = ssid;

                                    //WiFi signal
                                    CurrDev.wifiSig = cleanBuf[(int)Common.dataBox.wifiSignal];

                                    // Set after every CurrDev field has been written.
                                    okRcvd = true;

                                    break;

                                //ok packet
                                case '&':
                                    // Sets okRcvd without creating CurrDev, so an R request
                                    // answered this way reports no_answer.
                                    okRcvd = true;
                                    break;

                                //error packet
                                case '^':
                                    if (msg.Length > 2)
                                    {
                                        // ERR_code becomes the character code of the third payload
                                        // character. A two-character error frame leaves ERR_code
                                        // at its previous value, initially 0.
                                        ERR_code = msg[2];
                                    }
                                    errRcvd = true;
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

                Thread.Sleep(50);
            }

            // Reached after every exit from the loop, so a dropped or malformed stream also closes
            // the shared socket.
            disconnect();
        }

        /// <summary>
        /// Writes only while connected and returns true in every case, so the result does not show
        /// whether anything was sent.
        /// </summary>
        public static Boolean sendToBox(byte[] cmd)
        {
            //if socket exists
            if (socket != null && socket.Connected)
            {
                socket.Send(cmd);
            }

            return true;
        }

        /// <summary>
        /// Encodes the string as ASCII for commands such as "*@", with the same connection check
        /// and return value as the byte overload.
        /// </summary>
        public static Boolean sendToBox(string cmd)
        {
            //if socket exists
            if (socket != null && socket.Connected)
            {
                socket.Send(Encoding.ASCII.GetBytes(cmd));
            }

            return true;
        }
    }
}
