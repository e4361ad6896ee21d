/*
 * Collects host diagnostics and turns each into a readable text block: uptime from WMI, drive
 * space, network adapters, USB hubs, serial ports, a single ping and a fetched web page. Each
 * string property builds its report fresh on every read by appending formatted pieces passed
 * through addLine, so no state is shared and calls can come in any order. GetUptime and
 * GetUSBDevices return raw data that the uptime and usbDevices properties format, and
 * USBDeviceInfo holds one WMI row.
 */
using Newtonsoft.Json.Linq;
using NLog;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace CyraVo {
    public class Diagnostica {

        public static string uptime {
            get {
                // The TimeSpan components are used directly, so Hours stays in 0–23 and Days
                // carries the rest; for example 1 day 02:03:04 renders as "1 gg, 2 h, 3 min, 4
                // sec".
                var ts = GetUptime();
                return $"{ts.Days} gg, {ts.Hours} h, {ts.Minutes} min, {ts.Seconds} sec";
            }
        }

        public static TimeSpan GetUptime() {
            // This path binds the singleton Win32_OperatingSystem instance of the local machine,
            // so no query or enumeration is needed.
            var upTime = new ManagementObject("\\\\.\\root\\cimv2:Win32_OperatingSystem=@");
            // WMI returns LastBootUpTime as a DMTF datetime string, which
            // ManagementDateTimeConverter parses into a DateTime.
            DateTime lastBootUpTime = ManagementDateTimeConverter.ToDateTime(upTime["LastBootUpTime"].ToString());
            // Both sides are converted to UTC before subtracting, so a mismatch in kind between
            // the two values does not shift the result by the local offset.
            return DateTime.Now.ToUniversalTime() - lastBootUpTime.ToUniversalTime();
        }

        public static string diskUsage {
            get {
                string answ = "";

                foreach (DriveInfo d in DriveInfo.GetDrives()) {
                    answ += $"Drive {d.Name}".addLine();
                    answ += $"  File type: {d.DriveType}".addLine();
                    // Drives that are not ready report only name and type, because reading label,
                    // format or sizes from them would throw.
                    if (d.IsReady) {
                        answ += $"  Volume label: {d.VolumeLabel}".addLine();
                        answ += $"  File system: {d.DriveFormat}".addLine();
                        // Two integer divisions give whole mebibytes, rounded down: 5,368,709,120
                        // bytes becomes 5120 and prints as "5,120" with the current culture's
                        // group separator. Less than 1 Mb prints as an empty number, because the
                        // custom format "#,###" prints nothing for zero.
                        answ += $"  Available space to current user:{d.AvailableFreeSpace / 1024 / 1024:#,###} Mb".addLine();
                        answ += $"  Total available space:          {d.TotalFreeSpace / 1024 / 1024:#,###} Mb".addLine();
                        answ += $"  Total size of drive:            {d.TotalSize / 1024 / 1024:#,###} Mb ".addLine();
                    }
                }
                return answ;
            }
        }

        /// <summary>
        /// informazioni sulle interfacce di rete usando NetWork classlib in C#
        /// </summary>
        public static string networkInterfaces {
            get {
                string answ = "";

                IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                answ += $"Interface information for {computerProperties.HostName}.{computerProperties.DomainName}     ".addLine();
                // With no adapters the report is just the host header plus this line.
                if (nics == null || nics.Length < 1) {
                    answ += $"  No network interfaces found.".addLine();
                } else {
                    answ += $"  Number of interfaces .................... : {nics.Length}".addLine();
                    foreach (NetworkInterface adapter in nics) {
                        IPInterfaceProperties properties = adapter.GetIPProperties();
                        answ += $"".addLine();
                        answ += $"{adapter.Description}".addLine();
                        // Underlines the adapter description with '=' characters of the same
                        // length, so the underline matches the heading width.
                        answ += $"{string.Empty.PadLeft(adapter.Description.Length, '=')}".addLine();
                        answ += $"  Interface type .......................... : {adapter.NetworkInterfaceType}".addLine();
                        answ += $"  Physical Address ........................ : {adapter.GetPhysicalAddress().ToString()}".addLine();
                        answ += $"  Operational status ...................... : {adapter.OperationalStatus}".addLine();
                        string versions = "";

                        // Create a display string for the supported IP versions.
                        if (adapter.Supports(NetworkInterfaceComponent.IPv4)) {
                            versions = "IPv4";
                            // The DHCP server addresses of the adapter, so adapters without DHCP
                            // print no such line.
                            IPAddressCollection dhcpServers = adapter.GetIPProperties().DhcpServerAddresses;
                            // if any result?
                            if (dhcpServers.Count > 0) {
                                Console.WriteLine(adapter.Description);
                                foreach (IPAddress dhcp in dhcpServers) {
                                    answ += $"  DHCP server ............................. : {dhcp}".addLine();
                                }
                            }
                        }
                        // IPv6 support is appended with a separating space only when IPv4 was
                        // already recorded, giving "IPv4", "IPv6" or "IPv4 IPv6".
                        if (adapter.Supports(NetworkInterfaceComponent.IPv6)) {
                            if (versions.Length > 0) {
                                versions += " ";
                            }
                            versions += "IPv6";
                        }
                        if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback) {
                            // The following information is not useful for loopback adapters.
                            answ += $"  DNS suffix .............................. : {properties.DnsSuffix}".addLine();
                            // The MTU is read only for IPv4-capable adapters, since
                            // GetIPv4Properties is IPv4-specific.
                            if (adapter.Supports(NetworkInterfaceComponent.IPv4)) {
                                IPv4InterfaceProperties ipv4 = properties.GetIPv4Properties();
                                answ += $"  MTU...................................... : {ipv4.Mtu}".addLine();

                            }
                            answ += $"  DNS enabled ............................. : {properties.IsDnsEnabled}".addLine();
                            answ += $"  Dynamically configured DNS .............. : {properties.IsDynamicDnsEnabled}".addLine();
                            answ += $"  Receive Only ............................ : {adapter.IsReceiveOnly}".addLine();
                            answ += $"  Multicast ............................... : {adapter.SupportsMulticast}".addLine();
                            answ += $"".addLine();
                        }
                    }
                }
                return answ;
            }
        }

        /// <summary>
        /// info sui dispositivi USB
        /// </summary>
        public static string usbDevices {
            get {
                string answ = "";

                foreach (var dev in GetUSBDevices()) {
                    answ += $"Device ID: {dev.DeviceID}, PNP Device ID: {dev.PnpDeviceID}, Description: {dev.Description}".addLine();
                }
                return answ;
            }
        }

        public static List<USBDeviceInfo> GetUSBDevices() {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();

            ManagementObjectCollection collection;
            // The searcher is disposed right after Get, while the returned collection stays open
            // until it has been iterated and is disposed explicitly below.
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection) {
                // The WMI properties are cast straight to string, so a missing value comes through
                // as null in the USBDeviceInfo.
                devices.Add(new USBDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description")
                ));
            }

            collection.Dispose();
            return devices;
        }

        /// <summary>
        /// info su porte seriali
        /// </summary>
        public static string serialPorts {
            get {
                string answ = "";

                // Get all available serial ports:
                string[] ports = SerialPort.GetPortNames();
                // Examine each port:
                foreach (string s in ports) {
                    answ += $"Serial port: {s}".addLine();
                }

                return answ;
            }
        }

        /// <summary>
        /// fa ping a un IP e dice cosa succede
        /// </summary>
        /// <param name="target">IP target</param>
        /// <returns></returns>
        public static string pingIp(string target) {
            string answ = "";

            // The report always starts with this header line; when the reply is not a success
            // nothing else is added, so the caller gets only the header.
            answ += $"ping to target: {target}".addLine();
            using Ping pingSender = new Ping();

            // DontFragment asks that the 32-byte echo payload not be split, so the reply also
            // shows whether the path carries it unfragmented.
            PingOptions options = new PingOptions {
                DontFragment = true
            };

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // Timeout is in milliseconds, so replies slower than 120 ms count as failures and
            // leave only the header in the report.
            int timeout = 120;
            // Exceptions thrown by Send, such as an unresolvable host name, are not caught here
            // and reach the caller.
            PingReply reply = pingSender.Send(target, timeout, buffer, options);
            if (reply.Status == IPStatus.Success) {
                answ += "Success!".addLine();
                answ += $" Address: {reply.Address.ToString()}".addLine();
                answ += $" RoundTrip time: {reply.RoundtripTime} ms".addLine();
                answ += $" Time to live: {reply.Options.Ttl}".addLine();
                answ += $" Don't fragment: {reply.Options.DontFragment}".addLine();
                answ += $" Buffer size: {reply.Buffer.Length}".addLine();
            }
            return answ;
        }

        /// <summary>
        /// recupera una pagina
        /// </summary>
        /// <param name="targetUrl">url target</param>
        /// <returns></returns>
        public static string getPageContent(string targetUrl) {
            string answ = "";

            // Used to build entire input
            try {
                // The whole response body is read as one string through a StreamReader, which
                // guesses the encoding from the byte order mark or otherwise uses UTF-8.
                using (StreamReader sr = new StreamReader(WebRequest.Create(targetUrl).GetResponse().GetResponseStream())) {
                    // Append the entire thing
                    answ += sr.ReadToEnd();
                }
            } catch (Exception exc) {
                // Any failure replaces the content with a message holding the full exception text,
                // so callers get a string either way and must inspect it to tell an error from a
                // page.
                answ = $"Exception in recupero pagina: {Environment.NewLine}{exc}";
            }
            return answ;
        }
    }
}

namespace CyraVo {
    /// <summary>
    /// dati di un dispositivo USB (da WMI Win32_USBHub)
    /// </summary>
    public class USBDeviceInfo {
        /// <summary>
        /// Values are fixed at construction; the private setters keep them read-only from outside
        /// the class.
        /// </summary>
        public USBDeviceInfo(string deviceID, string pnpDeviceID, string description) {
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
            this.Description = description;
        }
        public string DeviceID { get; private set; }
        public string PnpDeviceID { get; private set; }
        public string Description { get; private set; }
    }
}
