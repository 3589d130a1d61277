/*
 * Validates dotted IPv4 text, lists the machine's running non-loopback adapters, and moves one
 * adapter onto a laser's /24 subnet or back to DHCP. Every adapter query starts from Up_Networks,
 * and IPv4 picks each adapter's first IPv4 unicast address, so GetLocalIP and
 * GetNetworkInformation see adapters in the order the system reports them. Both setters go through
 * Netsh, which turns an adapter Id into its name via GetNetworkInformation and runs the system
 * netsh tool, with null meaning success. Subnet checks here compare text up to the last dot, not
 * parsed addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WaveBoard_Lib
{
    /// <summary>
    /// IP 登录的检查与电脑网络适配器的配置
    /// </summary>
    public static class TCP_Helper
    {
        /// <summary>
        /// 一个网络适配器
        /// </summary>
        public class Network
        {
            public string Name { get; set; }
            public string Id { get; set; }
            public IPAddress Ip { get; set; }
        }

        #region< IP 检查 >
        /// <summary>
        /// 是否为 IP 地址：四个以点分隔的 0-255 的数
        /// </summary>
        public static bool IsIPAddress(string ip)
        {
            // A null string becomes empty, which splits into a single part and fails the count of
            // four.
            string[] parts = (ip ?? "").Split('.');
            return parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsAsciiDigit) && int.Parse(p) <= 255);
        }

        /// <summary>
        /// 已开启的、非回环的适配器
        /// </summary>
        private static IEnumerable<NetworkInterface> Up_Networks()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// Gives the adapter's first IPv4 unicast address, or null when it has only IPv6 addresses
        /// or none.
        /// </summary>
        private static IPAddress IPv4(NetworkInterface network)
        {
            return network.GetIPProperties().UnicastAddresses.Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>
        /// 是否存在任何网络连接
        /// </summary>
        public static bool GetAnyNetwork()
        {
            // True as soon as one adapter is up, even if that adapter has no IPv4 address.
            return Up_Networks().Any();
        }

        /// <summary>
        /// 第一个有 IPv4 地址的适配器的 IPv4 地址
        /// </summary>
        public static string GetLocalIP()
        {
            // Adapters without IPv4 give null and are skipped, so the result is null only when no
            // running adapter has one.
            IPAddress ip = Up_Networks().Select(IPv4).FirstOrDefault(a => a != null);
            return ip == null ? null : ip.ToString();
        }

        /// <summary>
        /// 是否同一网段（/24）；任一不是 IP 地址时返回 null
        /// </summary>
        public static bool? IsSameSegment(string ip1, string ip2)
        {
            if (!IsIPAddress(ip1) || !IsIPAddress(ip2))
            {
                return null;
            }
            return ip1.Substring(0, ip1.LastIndexOf('.')) == ip2.Substring(0, ip2.LastIndexOf('.'));
        }
        #endregion< IP 检查 >

        #region< 适配器配置 >
        /// <summary>
        /// 已开启、非回环、有 IPv4 地址的适配器
        /// </summary>
        public static List<Network> GetNetworkInformation()
        {
            return Up_Networks().Where(n => IPv4(n) != null).Select(n => new Network { Name = n.Name, Id = n.Id, Ip = IPv4(n) }).ToList();
        }

        /// <summary>
        /// 在激光器的网段里找一个无人应答的 IP，设给适配器（adapterId 为 null 时取第一个）
        /// null：网段内 IP 均已被使用；false：设置失败；true：设置成功
        /// </summary>
        public static bool? SetLocalToSameSegmentIP(string adapterId, string laserIp)
        {
            string segment = laserIp.Substring(0, laserIp.LastIndexOf('.') + 1);
            string freeIp = null;
            using (Ping ping = new Ping())
            {
                // Stops at the first host whose ping does not succeed, whether it times out or
                // fails otherwise; the laser's own address is never probed or chosen, and a subnet
                // where every host answers costs up to 254 probes before null.
                for (int i = 1; i < 255 && freeIp == null; i++)
                {
                    string ip = segment + i;
                    if (ip != laserIp && ping.Send(ip, 100).Status != IPStatus.Success)
                    {
                        freeIp = ip;
                    }
                }
            }
            if (freeIp == null)
            {
                return null;
            }
            return Netsh(adapterId, "static " + freeIp + " 255.255.255.0") == null;
        }

        /// <summary>
        /// 适配器改回自动获取 IP；成功返回 null，否则返回 netsh 的输出或错误
        /// </summary>
        public static string SetAutoIP(string adapterId)
        {
            // netsh's "source=dhcp" form replaces the static address and mask.
            return Netsh(adapterId, "source=dhcp");
        }

        /// <summary>
        /// netsh interface ip set address（Windows 自带）；成功返回 null，否则返回输出或错误
        /// </summary>
        private static string Netsh(string adapterId, string address)
        {
            try
            {
                List<Network> networks = GetNetworkInformation();
                // With a null adapterId the first listed adapter is taken; an Id that matches no
                // adapter is passed on as the name itself.
                Network network = networks.FirstOrDefault(n => adapterId == null || n.Id == adapterId);
                string name = network == null ? adapterId : network.Name;
                ProcessStartInfo info = new ProcessStartInfo("netsh", "interface ip set address name=\"" + name + "\" " + address);
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                // Only standard output is captured, so on failure the returned text is what netsh
                // printed there.
                info.RedirectStandardOutput = true;
                using (Process process = Process.Start(info))
                {
                    // Reading to the end before WaitForExit keeps netsh from blocking on a full
                    // output pipe.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 ? null : output;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including netsh being absent or not startable, comes back as its
                // message instead of a throw.
                return ex.Message;
            }
        }
        #endregion< 适配器配置 >
    }
}
