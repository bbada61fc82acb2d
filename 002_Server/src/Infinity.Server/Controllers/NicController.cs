/*
 * Reports every network adapter of the machine the server runs on as a JSON list of anonymous
 * objects. Each object holds the adapter's identity, status, type, speed and MAC address, plus its
 * unicast, DNS and gateway addresses, all read through System.Net.NetworkInformation.
 */
using Microsoft.AspNetCore.Mvc;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Infinity.Server.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class NicController : ControllerBase
    {
        // GET: NicController
        [HttpGet]
        public IActionResult GetNetworkInterfaces()
        {
            // Speed is the value NetworkInterface reports, in bits per second, and MacAddress is
            // PhysicalAddress.ToString, which gives hex digits without separators. IPv4Address is
            // the first unicast address of the InterNetwork family, or null if the adapter has
            // none, while IPConfig.IPAddresses lists all of them, IPv6 included.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Select(nic => new
                {
                    Id = nic.Id,
                    Name = nic.Name,
                    Description = nic.Description,
                    OperationalStatus = nic.OperationalStatus.ToString(),
                    NetworkInterfaceType = nic.NetworkInterfaceType.ToString(),
                    Speed = nic.Speed,
                    IsReceiveOnly = nic.IsReceiveOnly,
                    SupportsMulticast = nic.SupportsMulticast,
                    MacAddress = nic.GetPhysicalAddress().ToString(),
                    IPConfig = new
                    {
                        IPAddresses = nic.GetIPProperties().UnicastAddresses.Select(ip => ip.Address.ToString()),
                        DnsAddresses = nic.GetIPProperties().DnsAddresses.Select(dns => dns.ToString()),
                        GatewayAddresses = nic.GetIPProperties().GatewayAddresses.Select(gateway => gateway.Address.ToString())
                    },

                    IPv4Address = nic.GetIPProperties().UnicastAddresses
                        .FirstOrDefault(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString()
                })
                .ToList();

            return Ok(networkInterfaces);
        }
    }
}
