/*
 * A stand-in for the hydroponics control box, a device that can't be had here. It listens on
 * 127.0.0.1 at Common._BOX_PORT and serves connections one after another until it is stopped,
 * printing each command it receives. "*R" is answered with one frame holding the record, laid out
 * at the Common.dataBox offsets from the readings given on the command line as name=value pairs
 * (e.g. pH=725 IP=192.168.1.50 SSID=MyNet; a member not given is 0), or with the error frame
 * "*^C" when started with err=C. "*@" makes it print that it reboots and drop the connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace priroLor.Stubs
{
    class Box
    {
        static void Main(string[] args)
        {
            var readings = new Dictionary<string, string>();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                readings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
            }

            var listener = new TcpListener(IPAddress.Loopback, Common._BOX_PORT);
            listener.Start();
            Console.WriteLine("box listening on 127.0.0.1:" + Common._BOX_PORT);

            while (true)
            {
                using (Socket client = listener.AcceptSocket())
                {
                    try
                    {
                        byte[] buf = new byte[256];
                        int n;
                        while ((n = client.Receive(buf)) > 0)
                        {
                            string cmd = Encoding.ASCII.GetString(buf, 0, n);
                            Console.WriteLine("received " + cmd);

                            if (cmd == "*R")
                            {
                                client.Send(Frame(readings));
                            }
                            else if (cmd == "*@")
                            {
                                Console.WriteLine("rebooting");
                                break;
                            }
                        }
                    }
                    catch (SocketException)
                    {
                        //the program dropped the connection
                    }
                }
            }
        }

        //a two-byte little-endian length that counts itself, then the payload
        static byte[] Frame(Dictionary<string, string> readings)
        {
            string err;
            byte[] payload = readings.TryGetValue("err", out err)
                ? Encoding.ASCII.GetBytes("" + Common.WDGSTARTCHAR + Common.ERR + err)
                : Record(readings);

            byte[] frame = new byte[payload.Length + 2];
            BitConverter.GetBytes((ushort)frame.Length).CopyTo(frame, 0);
            payload.CopyTo(frame, 2);
            return frame;
        }

        //"*d", then each Common.dataBox member at its offset, as wide as the gap to the next one
        static byte[] Record(Dictionary<string, string> readings)
        {
            string ssid;
            readings.TryGetValue(Common.dataBox.SSID.ToString(), out ssid);
            byte[] ssidBytes = Encoding.ASCII.GetBytes(ssid ?? "");

            byte[] payload = new byte[(int)Common.dataBox.SSID + ssidBytes.Length + 1];
            payload[0] = (byte)Common.WDGSTARTCHAR;
            payload[1] = (byte)Common._DATA;

            Common.dataBox[] fields = Enum.GetValues<Common.dataBox>();
            for (int f = 0; f + 1 < fields.Length; f++)
            {
                string text;
                if (readings.TryGetValue(fields[f].ToString(), out text))
                {
                    byte[] bytes = fields[f] == Common.dataBox.IP
                        ? IPAddress.Parse(text).GetAddressBytes()
                        : BitConverter.GetBytes(ulong.Parse(text));
                    Array.Copy(bytes, 0, payload, (int)fields[f], fields[f + 1] - fields[f]);
                }
            }

            ssidBytes.CopyTo(payload, (int)Common.dataBox.SSID);
            payload[payload.Length - 1] = (byte)Common.WDGSEPARATOR;
            return payload;
        }
    }
}
