/*
 * Wired network, Wi-Fi, web server and proxy settings, with the address checks, net
 * speed codes and generation branches they rest on.
 */
using System;
using System.Linq;
using Galderex.Devices;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void WiredNetworkSettingsAreStoredAndReadBack()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            device.SetPort(5005);
            device.SetDns1("8.8.8.8");
            device.SetEthernetIpType(IpType.Static);
            device.SetEthernetIPAddress("192.168.1.20");
            device.SetEthernetNetMask("255.255.255.0");
            device.SetEthernetGateway("192.168.1.1");
            device.SetBaudRate(BaudRates.BR38400);

            // Each setter writes one option key, and Static is stored as DHCP "0".
            Assert.Equal(new[] { "5005", "8.8.8.8", "0", "192.168.1.20", "255.255.255.0", "192.168.1.1", "38400" },
                new[] { "UDPPort", "DNS", "DHCP", "IPAddress", "NetMask", "GATEIPAddress", "RS232BaudRate" }.Select(k => terminal.Options[k]));
            Assert.Equal((5005, "8.8.8.8", IpType.Static), (device.GetPort(), device.GetDns1(), device.GetEthernetIpType()));
            Assert.Equal(("192.168.1.20", "255.255.255.0", "192.168.1.1"),
                (device.GetEthernetIPAddress(), device.GetEthernetNetMask(), device.GetEthernetGateway()));
            Assert.Equal(BaudRates.BR38400, device.GetBaudRate());
            Assert.Equal(terminal.MacAddress, device.GetMACAddress());
            // IpType.Unknow is refused, and so is SetDns2 on this terminal. Both throw
            // DeviceConnectionException. The next two assertions show that neither refusal wrote
            // anything.
            Assert.Throws<DeviceConnectionException>(() => device.SetEthernetIpType(IpType.Unknow));
            Assert.Throws<DeviceConnectionException>(() => device.SetDns2("8.8.4.4"));
            Assert.Equal("0", terminal.Options["DHCP"]);
            Assert.DoesNotContain("DNS2", terminal.Options.Keys);
        }

        [Fact]
        public void OldGenerationKeepsBothDnsServers()
        {
            // With a US10C serial, DNS servers are stored under DNS1 and DNS2 and no plain DNS key
            // is written.
            var terminal = Terminals.Create("US10C-0001");
            var device = Terminals.Connect(terminal);

            device.SetDns1("1.1.1.1");
            device.SetDns2("1.0.0.1");

            Assert.Equal(("1.1.1.1", "1.0.0.1"), (terminal.Options["DNS1"], terminal.Options["DNS2"]));
            Assert.Equal(("1.1.1.1", "1.0.0.1"), (device.GetDns1(), device.GetDns2()));
            Assert.DoesNotContain("DNS", terminal.Options.Keys);
        }

        [Fact]
        public void EveryNetSpeedRoundTripsThroughItsTerminalCode()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            // This is the full mapping between NetSpeed values and HiSpeedNet codes. Codes 2, 3, 6
            // and 7 are not used.
            var codes = new[] { (NetSpeed.S10_H, "0"), (NetSpeed.S100_H, "1"), (NetSpeed.S10_F, "4"), (NetSpeed.S100_F, "5"), (NetSpeed.AUTO, "8") };

            foreach (var (speed, code) in codes)
            {
                device.SetNetSpeed(speed);
                Assert.Equal(code, terminal.Options["HiSpeedNet"]);
                Assert.Equal(speed, device.GetNetSpeed());
            }
            // "3" is not one of the five codes, so GetNetSpeed throws instead of guessing a speed.
            terminal.Options["HiSpeedNet"] = "3";
            Assert.ThrowsAny<Exception>(() => device.GetNetSpeed());
        }

        [Fact]
        public void AddressesThatAreNotDottedIPv4AreRefusedBeforeWriting()
        {
            // A US10C terminal is used because there SetDns2 is accepted. A refusal can therefore
            // only come from the address check, not from the DNS2 rule shown in the first test.
            var terminal = Terminals.Create("US10C-0001");
            var device = Terminals.Connect(terminal);
            Action<string>[] setters = { device.SetEthernetIPAddress, device.SetEthernetNetMask, device.SetEthernetGateway,
                device.SetDns1, device.SetDns2, device.SetWiFiIPAddress, device.SetWiFiNetMask, device.SetWiFiGateway,
                ip => device.SetWebServerIpAndPort(ip, 80) };

            foreach (var set in setters)
                foreach (var bad in new[] { "256.1.1.1", "10.0.0", "server.local", "01.2.3.4" })
                    Assert.Throws<DeviceConnectionException>(() => set(bad));
            // Only the four keys present before any setter runs may remain. This proves that no
            // refused address was written under any key.
            Assert.Empty(terminal.Options.Keys.Except(new[] { "BiometricType", "BiometricVersion", "~ZKFPVersion", "~DeviceName" }));
        }

        [Fact]
        public void WiFiSettingsAreStoredAndReadBack()
        {
            var terminal = Terminals.Create();
            // WIFI "1" makes the terminal report Wi-Fi as installed, and removing the key at the
            // end makes GetWiFiInstalled return false.
            terminal.Options["WIFI"] = "1";
            var device = Terminals.Connect(terminal);

            device.SetWiFiEnabled(true);
            device.SetWiFiIpType(IpType.Dynamic);
            device.SetWiFiIPAddress("10.1.1.5");
            device.SetWiFiNetMask("255.255.0.0");
            device.SetWiFiGateway("10.1.0.1");
            device.SetWiFiSSID("office");
            device.SetWiFiPassword("s3cret!");

            // Dynamic is stored as WirelessDHCP "1". The password is stored as Base64 of its UTF-8
            // bytes and decoded again by GetWiFiPassword.
            Assert.Equal(new[] { "1", "1", "10.1.1.5", "255.255.0.0", "10.1.0.1", "office", Convert.ToBase64String("s3cret!"u8.ToArray()) },
                new[] { "WifiOn", "WirelessDHCP", "WirelessAddr", "WirelessMask", "WirelessGateWay", "WirelessSSID", "WirelessKey" }.Select(k => terminal.Options[k]));
            Assert.True(device.WiFiInstalled && device.GetWiFiInstalled() && device.GetWiFiEnabled());
            Assert.Equal((IpType.Dynamic, "10.1.1.5", "255.255.0.0", "10.1.0.1"),
                (device.GetWiFiIpType(), device.GetWiFiIPAddress(), device.GetWiFiNetMask(), device.GetWiFiGateway()));
            Assert.Equal(("office", "s3cret!"), (device.GetWiFiSSID(), device.GetWiFiPassword()));
            Assert.Throws<DeviceConnectionException>(() => device.SetWiFiIpType(IpType.Unknow));
            terminal.Options.Remove("WIFI");
            Assert.False(device.GetWiFiInstalled());
        }

        [Theory]
        [InlineData("IF800-0001", "Ver 6.60-7242-01", "WirelessKeyEx")]
        [InlineData("US10C-0001", "Ver 6.60-7242-01", "WirelessKey")]
        public void WiFiPasswordKeyFollowsCustomFirmware(string serial, string firmware, string key)
        {
            var terminal = Terminals.Create(serial);
            terminal.Firmware = firmware;
            var device = Terminals.Connect(terminal);

            device.SetWiFiPassword("pw");

            Assert.Equal(Convert.ToBase64String("pw"u8.ToArray()), terminal.Options[key]);
            // Exactly one key starting with "WirelessKey" may exist, so the password is never
            // written under both names.
            Assert.Single(terminal.Options.Keys, k => k.StartsWith("WirelessKey"));
            Assert.Equal("pw", device.GetWiFiPassword());
        }

        [Fact]
        public void WebServerSslAndProxyAreStoredOnlyByGalderexTerminals()
        {
            // On this MF900 terminal, disabling the web server stores DisablePushFunOn "1", which
            // is an inverted flag. SSL and proxy values are stored and read back.
            var terminal = Terminals.Create("MF900-0001");
            var device = Terminals.Connect(terminal);

            device.SetWebServerEnabled(false);
            device.SetSslEnabled(true);
            device.SetProxyServerEnabled(true);
            device.SetProxyServerIp("10.2.2.2");
            device.SetProxyServerPort(3128);

            Assert.Equal(new[] { "1", "1", "1", "10.2.2.2", "3128" }, new[] { "DisablePushFunOn", "IsSupportSSL",
                "EnableProxyServer", "ProxyServerIP", "ProxyServerPort" }.Select(k => terminal.Options[k]));
            Assert.Equal((false, true, true, "10.2.2.2", 3128), (device.GetWebServerEnabled(), device.GetSslEnabled(),
                device.GetProxyServerEnabled(), device.GetProxyServerIp(), device.GetProxyServerPort()));
            // Turning the web server back on flags that a reboot is required.
            device.SetWebServerEnabled(true);
            Assert.True(device.IsRebootRequired);

            // On a default terminal, the SSL and proxy setters write no keys. The getters return
            // true, true, true, "" and 0 even though DisablePushFunOn is "1" and SSL was set to
            // false.
            var other = Terminals.Create();
            var otherDevice = Terminals.Connect(other);
            other.Options["DisablePushFunOn"] = "1";
            otherDevice.SetSslEnabled(false);
            otherDevice.SetProxyServerIp("10.2.2.2");
            Assert.Equal((true, true, true, "", 0), (otherDevice.GetWebServerEnabled(), otherDevice.GetSslEnabled(),
                otherDevice.GetProxyServerEnabled(), otherDevice.GetProxyServerIp(), otherDevice.GetProxyServerPort()));
            Assert.False(other.Options.ContainsKey("IsSupportSSL") || other.Options.ContainsKey("ProxyServerIP"));
            Assert.True(otherDevice.IsRebootRequired);
        }

        [Theory]
        [InlineData("US10C-0001", "WebServerIP", "WebServerPort")]
        [InlineData("IF800-0001", "ICLOCKSVRURL", "IclockSvrPort")]
        public void WebServerAddressUrlAndClearUseTheGenerationKeys(string serial, string ipKey, string portKey)
        {
            var terminal = Terminals.Create(serial);
            var device = Terminals.Connect(terminal);

            device.SetWebServerIpAndPort("10.0.0.5", 8081);
            Assert.Equal(("0", "10.0.0.5", "8081"), (terminal.Options["WebServerURLModel"], terminal.Options[ipKey], terminal.Options[portKey]));
            Assert.Equal((WebServerMode.Ip, "10.0.0.5", 8081), (device.GetWebServerMode(), device.GetServerIp(), device.GetServerPort()));

            // In URL mode the URL is always written to ICLOCKSVRURL, while the port keeps the
            // generation's key.
            device.SetWebServerUrlAndPort("https://clock.example", 8443);
            Assert.Equal(("https://clock.example", "8443"), (terminal.Options["ICLOCKSVRURL"], terminal.Options[portKey]));
            Assert.Equal((WebServerMode.Url, "https://clock.example", 8443), (device.GetWebServerMode(), device.GetServerUrl(), device.GetServerPort()));

            device.ClearWebServer();
            Assert.Equal((WebServerMode.Ip, "", 80), (device.GetWebServerMode(), device.GetServerUrl(), device.GetServerPort()));
            Assert.Equal(serial.StartsWith("US10C") ? "0.0.0.0" : "", device.GetServerIp());
        }
    }
}
