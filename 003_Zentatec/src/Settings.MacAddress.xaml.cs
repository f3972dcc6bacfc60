/*
 * Finds the interface that owns the first address the host name resolves to and returns its MAC
 * address as colon-separated hex, or all zeros on any failure.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Zentatec;

public partial class Settings : ContentPage
{
    public string GetMacAddress()
    {
        try
        {
            // Only the first resolved address is matched, so the chosen interface depends on DNS
            // ordering.
            IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];
            NetworkInterface networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                                                                .FirstOrDefault(nic => nic.GetIPProperties().UnicastAddresses
                                                                .Any(addr => addr.Address.Equals(ipAddress)));
            if (networkInterface == null)
            {
                // Thrown so the catch returns the fallback.
                throw new Exception("Network interface not found.");
            }

            // Bytes 0A 1B 2C become "0A-1B-2C", then "0A:1B:2C".
            return BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":").ToUpper();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error retrieving MAC address: " + ex.Message);
            return "00:00:00:00:00:00";  // Fallback in case of any exception
        }
    }
}
