/*
 * Holds in one static class the character codes, ports, timeouts, reserved probe values and enums
 * used for the box and server links, and turns raw integer readings into display strings with
 * units. Device keeps one box's latest readings as unscaled integers, plus the access points it
 * lists; each access point maps its encryption code to a label and can be ordered by signal
 * through compare.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace priroLor
{
    public static class Common
    {
        public const string SENDER_ID = "<SENDER_ID>"; // Project number
        public const string SERVER_API_KEY = "<SERVER_API_KEY>";

        public const int _LIGHT_THRESH = 30000;
         public const string _SERVER_ADDR = "user.cloudhost.example";
        public const int _BOX_PORT = 42001;
        public const int _SERVER_PORT = 42002;
        public const int _REGID_PORT = 42003;
        public const int _UPGRADE_PORT=42004;

        public const int _SOCKET_TIMEOUT = 15000;
        public const int _BOX_UPDATE_TIMEOUT = 20; // seconds
        public const int _SERVER_ANSWER_TIMEOUT = 5000;

        //************* Acesso FTP *************
        public const string FTP_LOGIN = "mobile_app";
        public const string FTP_PASS = "<FTP_PASSWORD>";

        public const ushort _SEND_AGAIN_DELAY = 300; // ms


        public const float _leaf_Temp_quantum = 0.2f; // degrees Celsius
        /// <summary>
        /// These are reserved raw probe values at the top of the 16-bit range, so a reading counts
        /// as a measurement only when it is below 0xFFFE.
        /// </summary>
        public const ushort _PROBE_ERR = 0xFFFE;
        public const ushort _PROBE_ZERO = 0x0000;
        public const ushort _PROBE_OVER_RANGE = 0xFFFF;

        public const string __IPADDRBOX = "192.168.4.1";

        public const char WDGSTARTCHAR = '*';
        /// <summary>
        /// 127 is the ASCII DEL control character.
        /// </summary>
        public const char WDGENDCHAR = (char)127;
        public const char WDGSEPARATOR = (char)31; // US ASCII Code for binary data

        /// <summary>
        /// Some one-character codes repeat across groups: '&amp;' is OK and _OK, 'L' is _EXT_LOG
        /// and _LOGIN_OK, 'A' is _GOTO_CTRL_UPGRADE_MODE and _APP_INFO, 'R' is _EXT_CONFIG_READ and
        /// _SEND_RECORD, and 'f' is ASK_FOR_ABORT and _FORGET. A received character therefore only
        /// has meaning together with the channel it came on.
        /// </summary>
        public const char OK = '&';
        public const char ASK_FOR_ABORT = 'f';
        public const char ERR = '^';
        public const char ERR_BadRequest = '9';

        public const char _EXT_CONFIG_READ = 'R';
        public const char _EXT_CONFIG_SAVE = 'S';


        public const char _EXT_LOG = 'L';
        public const char _EXT_OUTPUT = 'X';
        public const char _GOTO_CTRL_UPGRADE_MODE = 'A';
        public const char _REBOOT = 'Z';
        public const char _EXT_COM = 'E';

        // Error codes
        public const int _SOLUTION_LOW_LEVEL = 0x01;
        public const int _SOLUTION_HIGH_LEVEL = 0x02;
        public const int _FLOOD = 0x03;
        public const int _EC_TANK_EMPTY = 0x04;
        /// <summary>
        /// The group skips from 0x04 to 0x06, so these codes do not form a dense range for array
        /// indexing.
        /// </summary>
        public const int _pHm_TANK_EMPTY = 0x06;
        public const int _pHp_TANK_EMPTY = 0x07;

        public const byte _INPUT_QTY = 9;

        public const int _SETTINGS_LENGHT = 138;

        public enum connState
        {
            disconnected,
            connecting,
            connected,
            logging,
            logged
        }

        #region Upgade Box

        public const char _OK = '&';
        public const char ERASE_FLASH = '$';
        public const char _UPGRADE_READY = 'u';  // New version Upgrade Ready
        public const char _APLIST = 'w';

        #endregion

        #region Acess Server
        // Box commands
          public const char _WIFI_INFO = 'W';
          public const char _APP_INFO = 'A';

        // Server Message Codes
          public const char _LOGIN_OK = 'L';
          public const char _LOGIN_FAIL = 'l';
          public const char _NO_ACCOUNT = '_';
          public const char _MESSAGE = 'm';
          public const char _DATA_SERV = 'S';
          public const char _DEV_LIST = 'D';
          public const char _DATA = 'd';
          public const char _SEND_RECORD = 'R';
          public const char SEND_EXP = 'e';
          public const char _NOTIF = 'n';
          public const char _ALARM_CHANGE = 'a';
          public const char _PLOT_DATA = 'p';
          public const char _FORGET = 'f';
          public const char SERVER_ACCESS_DENIED = 'x';

        public enum wifiMode
        {
            NoWifi,
            Direct,
            Local,
            Cloud
        }
        public enum deviceVisibility
        {
            disconnected,
            upgrade,
            connected,
            connecting
        }
        /// <summary>
        /// Ordinals rise with strength, from 0 for NO_SIGNAL to 6 for EXCELENT, so a larger value
        /// means a stronger signal.
        /// </summary>
        public enum signalForce
        {
            NO_SIGNAL,
            EXTREMLY_LOW,
            VERY_LOW,
            LOW,
            OK,
            GOOD,
            EXCELENT
        }
        /// <summary>
        /// Members carry explicit numbers, not ordinals: steps of 4 from serial to pH, steps of 2
        /// across the sensor fields, steps of 4 again up to wifiSignal, and 1 before SSID. Casting
        /// a member to int gives these numbers.
        /// </summary>
        public enum dataBox
        {
            serial      = 2,
            microKey    = 6,
            firmware    = 10,
            pH          = 14,
            EC          = 16,
            WT          = 18,
            AT          = 20,
            AH          = 22,
            LS          = 24,
            secFromBoot = 26,
            IP          = 30,
            writes      = 34,
            wifiSignal  = 38,
            SSID        = 39
        }
        public const byte CURRENT_TIMEZONE = 0;

        #endregion

        /// <summary>
        /// Numbering starts at 1, so default(notifType), which is 0, matches no named member.
        /// </summary>
        public enum notifType
        {
            alarm   = 1,
            boxConn = 2,
            info    = 3
        }
        public enum ECunit
        {
            mScm,
            PPM500,
            PPM650,
            PPM700
        }
        public enum indexes
        {
            _pH,
            _EC,
            _WT,
            _AT,
            _AH,
            _LS,
            _VPD
        }

        /// <summary>
        /// Divides the raw value for its index and appends units, formatting in the current
        /// culture, so the decimal mark may be a comma. For example, pH 725 gives 7.25 pH. EC 150
        /// gives 1.50mS/cm and 750ppm, and the ppm figure is always v*5 whatever ECunit is. AH 655
        /// gives 65.5 % and VPD 120 gives 1.20 kPa. Every other index, including _WT and _AT, takes
        /// the temperature branch: 253 gives 25.3°C - 77.5°F, since 25.3*1.8+32 is 77.54.
        /// </summary>
        public static string toUnitStringWithUnit(int value, indexes index)
        {
            float v = value;
            switch (index)
            {
                case indexes._pH:  // parameter pH
                    return (v / 100).ToString("F2") + " pH";
                case indexes._EC:  // parameter EC
                    return (v / 100).ToString("F2") + "mS/cm - " + (v * 5).ToString("F0") + "ppm";
                case indexes._AH:
                    return (v / 10).ToString("F1") + " %";
                case indexes._VPD:
                    return (v / 100).ToString("F2") + " kPa";
                default: // parameter T
                    return (v / 10).ToString("F1") + "°C - " + (v / 10 * 1.8f + 32).ToString("F1") + "°F";
            }
        }

        public enum unitType
        {
            pH,
            EC,
            T,
            percent,
            lux,
            kPa
        }
    }
    public class Device
    {
        public class AccessPoint
        {
            public String SSID;
            public string MAC;
            public uint signal;  // percentage
            public uint CHANNEL;
            public uint ENC;  // 0=Open, 1=WEP, 2=WPA_PSK, 3=WPA2_PSK, 4=WPA_WPA2_PSK

            public AccessPoint() { }
            /// <summary>
            /// Codes 5 and 6 get only numbered labels, and any value above 6 yields security err.
            /// </summary>
            public string securityString()
            {
                switch (ENC)
                {
                    case 0:
                        return "open";
                    case 1:
                        return "security WEP";
                    case 2:
                        return "security WPA PSK";
                    case 3:
                        return "security WPA2 PSK";
                    case 4:
                        return "security WPA WPA2 PSK";
                    case 5:
                        return "security 5";
                    case 6:
                        return "security 6";
                    default:
                        return "security err";
                }
            }
        }

        public String wifiSSID;
        /// <summary>
        /// APlist is not initialised here, so it stays null until assigned and must be checked
        /// before iterating.
        /// </summary>
        public System.Collections.Generic.List<AccessPoint> APlist;

        public IPAddress IPaddr = new IPAddress(new byte[] { 0, 0, 0, 0 });
        public uint timeFromBoot = 0;

        public uint writes = 0;

        public uint firmware = 0;
        public uint serial = 0; // microKey uint32_t

        public uint wifiSig = 0;
        /// <summary>
        /// No scaling is applied to readings in this class; pass them as int to
        /// Common.toUnitStringWithUnit with the matching indexes member for display.
        /// </summary>
        public uint pH = 0; // pH uint16_t
        public uint EC = 0; // EC uint16_t
        public uint WT = 0; // T_H2O uint16_t
        public uint AT = 0; // T_AIR uint16_t
        public uint AH = 0; // RH AIR uint16_t
        public uint LS = 0; // Quantun Light Sensor uint16_t

        /// <summary>
        /// Orders two access points by signal alone and returns 1 when ap1 is stronger, so
        /// List.Sort with this method puts the weakest first. It compares rather than subtracts
        /// because signal is a uint, and a difference below zero would wrap around.
        /// </summary>
        public int compare(Device.AccessPoint ap1, Device.AccessPoint ap2)
        {
            if (ap1.signal == ap2.signal)
                return 0;
            else if (ap1.signal > ap2.signal)
                return 1;
            else
                return -1;
        }
    }

}
