using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WifiState
{
    /// <summary>
    /// 一个WiFi网络
    /// </summary>
    public class WIFI
    {
        public string SSID { get; set; }
        /// <summary>
        /// 网络是否加密
        /// </summary>
        public bool SecurityEnabled { get; set; }
    }

    public class ResultEventArgs : EventArgs
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// 经 Windows 的 Native Wifi API（wlanapi.dll）管理第一块无线网卡
    /// </summary>
    public class BNetWorkManage
    {
        private static WIFI LastWifi;

        private EventHandler<ResultEventArgs> receivedInfo;
        private string pendingResult;

        /// <summary>
        /// 连接结果："Connected"（已连接）、"Success"、"Error"（连接失败）或 "Exception"（API失败）。
        /// 结果在订阅之前产生时，订阅时补发。
        /// </summary>
        public event EventHandler<ResultEventArgs> ReceivedInfo
        {
            add
            {
                string result;
                lock (this)
                {
                    receivedInfo += value;
                    result = pendingResult;
                    pendingResult = null;
                }
                if (result != null)
                {
                    ThreadPool.QueueUserWorkItem(state => value(null, new ResultEventArgs() { Content = result }));
                }
            }
            remove
            {
                lock (this)
                {
                    receivedInfo -= value;
                }
            }
        }

        private void OnReceivedInfo(string content)
        {
            EventHandler<ResultEventArgs> handler;
            lock (this)
            {
                handler = receivedInfo;
                if (handler == null)
                {
                    pendingResult = content;
                }
            }
            if (handler != null)
            {
                handler(null, new ResultEventArgs() { Content = content });
            }
        }

        public List<WIFI> GetWifiList()
        {
            List<WIFI> list = new List<WIFI>();
            WithInterface((client, guid) =>
            {
                IntPtr networks;
                Check(WlanGetAvailableNetworkList(client, ref guid, 0, IntPtr.Zero, out networks));
                int count = Marshal.ReadInt32(networks);
                int size = Marshal.SizeOf(typeof(WLAN_AVAILABLE_NETWORK));
                for (int i = 0; i < count; i++)
                {
                    WLAN_AVAILABLE_NETWORK network = (WLAN_AVAILABLE_NETWORK)Marshal.PtrToStructure(networks + 8 + i * size, typeof(WLAN_AVAILABLE_NETWORK));
                    string ssid = Encoding.UTF8.GetString(network.dot11Ssid.ucSSID, 0, (int)network.dot11Ssid.uSSIDLength);
                    if (!list.Any(w => w.SSID == ssid))
                    {
                        list.Add(new WIFI() { SSID = ssid, SecurityEnabled = network.bSecurityEnabled });
                    }
                }
                WlanFreeMemory(networks);
            });
            return list;
        }

        /// <summary>
        /// 网卡当前是否连接在该网络上
        /// </summary>
        public bool WifiConnected(WIFI wifi)
        {
            bool connected = false;
            WithInterface((client, guid) =>
            {
                uint size;
                IntPtr attributes;
                if (WlanQueryInterface(client, ref guid, WLAN_INTF_OPCODE_CURRENT_CONNECTION, IntPtr.Zero, out size, out attributes, IntPtr.Zero) != 0)
                {
                    return;
                }
                // WLAN_CONNECTION_ATTRIBUTES: isState, wlanConnectionMode, strProfileName[256], 然后是 dot11Ssid
                int length = Marshal.ReadInt32(attributes, 520);
                byte[] ssid = new byte[length];
                Marshal.Copy(attributes + 524, ssid, 0, length);
                connected = Marshal.ReadInt32(attributes) == WLAN_INTERFACE_STATE_CONNECTED && Encoding.UTF8.GetString(ssid) == wifi.SSID;
                WlanFreeMemory(attributes);
            });
            return connected;
        }

        public bool IsNoKey(WIFI wifi)
        {
            return !wifi.SecurityEnabled;
        }

        /// <summary>
        /// 该网络配置文件中保存的明文密码，没有时返回空字符串
        /// </summary>
        public string GetPassword(string ssid)
        {
            string password = string.Empty;
            try
            {
                WithInterface((client, guid) =>
                {
                    IntPtr xml;
                    uint flags = WLAN_PROFILE_GET_PLAINTEXT_KEY;
                    uint access;
                    if (WlanGetProfile(client, ref guid, ssid, IntPtr.Zero, out xml, ref flags, out access) != 0)
                    {
                        return;
                    }
                    XDocument profile = XDocument.Parse(Marshal.PtrToStringUni(xml));
                    WlanFreeMemory(xml);
                    XElement key = profile.Descendants(ProfileNamespace + "keyMaterial").FirstOrDefault();
                    XElement isProtected = profile.Descendants(ProfileNamespace + "protected").FirstOrDefault();
                    if (key != null && (isProtected == null || isProtected.Value == "false"))
                    {
                        password = key.Value;
                    }
                });
            }
            catch (Exception)
            {
            }
            return password;
        }

        /// <summary>
        /// 为该网络设置配置文件（开放或 WPA2-Personal）并请求连接，结果稍后经 ReceivedInfo 通知
        /// </summary>
        public void ConnectToWifi(WIFI wifi, string password)
        {
            LastWifi = wifi;
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (WifiConnected(wifi))
                    {
                        OnReceivedInfo("Connected");
                        return;
                    }
                    WithInterface((client, guid) =>
                    {
                        uint reason;
                        Check(WlanSetProfile(client, ref guid, 0, Profile(wifi, password), null, true, IntPtr.Zero, out reason));
                        WLAN_CONNECTION_PARAMETERS parameters = new WLAN_CONNECTION_PARAMETERS();
                        parameters.wlanConnectionMode = WLAN_CONNECTION_MODE_PROFILE;
                        parameters.strProfile = wifi.SSID;
                        parameters.dot11BssType = DOT11_BSS_TYPE_INFRASTRUCTURE;
                        Check(WlanConnect(client, ref guid, ref parameters, IntPtr.Zero));
                    });
                    for (int i = 0; i < 40; i++)
                    {
                        Thread.Sleep(500);
                        if (WifiConnected(wifi))
                        {
                            OnReceivedInfo("Success");
                            return;
                        }
                    }
                    OnReceivedInfo("Error");
                }
                catch (Exception)
                {
                    OnReceivedInfo("Exception");
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 最近一次 ConnectToWifi 的网络
        /// </summary>
        public WIFI GetWifi()
        {
            return LastWifi;
        }

        private static string Profile(WIFI wifi, string password)
        {
            string name = SecurityElement.Escape(wifi.SSID);
            string security = wifi.SecurityEnabled
                ? "<authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption>"
                  + "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + SecurityElement.Escape(password) + "</keyMaterial></sharedKey>"
                : "<authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption>";
            return "<?xml version=\"1.0\"?><WLANProfile xmlns=\"" + ProfileNamespace.NamespaceName + "\"><name>" + name + "</name>"
                + "<SSIDConfig><SSID><name>" + name + "</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>auto</connectionMode>"
                + "<MSM><security>" + security + "</security></MSM></WLANProfile>";
        }

        /// <summary>
        /// 打开 WLAN 句柄，对第一块无线网卡执行操作后关闭
        /// </summary>
        private static void WithInterface(Action<IntPtr, Guid> action)
        {
            uint version;
            IntPtr client;
            Check(WlanOpenHandle(2, IntPtr.Zero, out version, out client));
            try
            {
                IntPtr interfaces;
                Check(WlanEnumInterfaces(client, IntPtr.Zero, out interfaces));
                // WLAN_INTERFACE_INFO_LIST: dwNumberOfItems, dwIndex, 然后第一块网卡的 InterfaceGuid
                int count = Marshal.ReadInt32(interfaces);
                Guid guid = count > 0 ? (Guid)Marshal.PtrToStructure(interfaces + 8, typeof(Guid)) : Guid.Empty;
                WlanFreeMemory(interfaces);
                if (count > 0)
                {
                    action(client, guid);
                }
            }
            finally
            {
                WlanCloseHandle(client, IntPtr.Zero);
            }
        }

        private static void Check(uint result)
        {
            if (result != 0)
            {
                throw new Exception("WLAN API 错误: " + result);
            }
        }

        #region Native Wifi API
        private static readonly XNamespace ProfileNamespace = "http://www.microsoft.com/networking/WLAN/profile/v1";
        private const int WLAN_INTF_OPCODE_CURRENT_CONNECTION = 7;
        private const int WLAN_INTERFACE_STATE_CONNECTED = 1;
        private const uint WLAN_PROFILE_GET_PLAINTEXT_KEY = 4;
        private const int WLAN_CONNECTION_MODE_PROFILE = 0;
        private const int DOT11_BSS_TYPE_INFRASTRUCTURE = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct DOT11_SSID
        {
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_AVAILABLE_NETWORK
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            public DOT11_SSID dot11Ssid;
            public int dot11BssType;
            public uint uNumberOfBssids;
            public bool bNetworkConnectable;
            public uint wlanNotConnectableReason;
            public uint uNumberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] dot11PhyTypes;
            public bool bMorePhyTypes;
            public uint wlanSignalQuality;
            public bool bSecurityEnabled;
            public int dot11DefaultAuthAlgorithm;
            public int dot11DefaultCipherAlgorithm;
            public uint dwFlags;
            public uint dwReserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WLAN_CONNECTION_PARAMETERS
        {
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string strProfile;
            public IntPtr pDot11Ssid;
            public IntPtr pDesiredBssidList;
            public int dot11BssType;
            public uint dwFlags;
        }

        [DllImport("wlanapi.dll")]
        private static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanGetAvailableNetworkList(IntPtr hClientHandle, ref Guid pInterfaceGuid, uint dwFlags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, int OpCode, IntPtr pReserved, out uint pdwDataSize, out IntPtr ppData, IntPtr pWlanOpcodeValueType);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint WlanGetProfile(IntPtr hClientHandle, ref Guid pInterfaceGuid, string strProfileName, IntPtr pReserved, out IntPtr pstrProfileXml, ref uint pdwFlags, out uint pdwGrantedAccess);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint WlanSetProfile(IntPtr hClientHandle, ref Guid pInterfaceGuid, uint dwFlags, string strProfileXml, string strAllUserProfileSecurity, bool bOverwrite, IntPtr pReserved, out uint pdwReasonCode);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanConnect(IntPtr hClientHandle, ref Guid pInterfaceGuid, ref WLAN_CONNECTION_PARAMETERS pConnectionParameters, IntPtr pReserved);
        #endregion
    }
}
