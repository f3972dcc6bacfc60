/*
 * Logs the user out when Windows reports that the system is suspending. The constructor subscribes
 * to SystemEvents.PowerModeChanged, and on Suspend, AutoLogout sends the stored auth token and
 * this machine's MAC address to AuthenticationModule.HandleUserLogout.
 */
using Microsoft.Win32;
using System;
using System.Net;
using Zentatec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Linq;
using System.Net.Http;

namespace Zentatec
{
    public class SleepModeService
    {
        public SleepModeService()
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                AutoLogout();
            }
        }

        /// <summary>
        /// This is async void, so the power event handler returns without waiting for the logout.
        /// Every exception, network or other, is caught here and dropped.
        /// </summary>
        private async void AutoLogout()
        {
            try
            {
                // Reads sauthToken, the key SSO.Initialize writes; when it is absent, an empty
                // token is sent.
                string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;
                string macAddresses = GetMacAddress();
                JObject logoutDataPayload = new JObject
                    {
                        { "macAddress", macAddresses },
                        { "authToken", authToken }
                    };
                AuthenticationModule authService = new AuthenticationModule();
                Response response = await authService.HandleUserLogout(logoutDataPayload);

                if (response.IsError())
                {
                    string errorMessage = response.Message;
                    // Server messages containing Bad Request are replaced with a generic text;
                    // other messages are passed to the popup unchanged.
                    if (errorMessage.Contains("Bad Request"))
                    {
                        errorMessage = "Somthing went wrong. Please try again.";
                        new PopupPage(errorMessage, "Logout Failed");
                    }
                    else
                    {
                        new PopupPage(errorMessage, "Logout Failed");
                    }
                }
            }
            catch (HttpRequestException)
            {
            }
            catch (Exception)
            {
            }
        }

        public string GetMacAddress()
        {
            try
            {
                // Uses the first address the host name resolves to and looks for the adapter that
                // owns it. For example, adapter bytes 0A 1B 2C 3D 4E 5F become
                // "0A:1B:2C:3D:4E:5F". Any failure, including no matching adapter, is logged and a
                // fixed fallback string is returned.
                IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];

                // Get the network interface associated with the local IP address
                NetworkInterface targetAdapter = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(nic => nic.GetIPProperties().UnicastAddresses
                        .Any(addr => addr.Address.Equals(ipAddress)));

                return targetAdapter == null ? throw new Exception("Network interface not found.") : BitConverter.ToString(targetAdapter.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":").ToUpper();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error retrieving MAC address: {ex.Message}");
                return "00:00:00:00:00:00";
            }
        }
    }
}
