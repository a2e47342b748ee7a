using System.Collections.Generic;

namespace LanlaLin.Computer
{
    // The in-game network every computer shares: web servers by address. No real network.
    public class ComputerNetwork
    {
        private static readonly Dictionary<string, WebServer> servers = new Dictionary<string, WebServer>();

        internal static void Register(string address, WebServer server)
        {
            servers[address] = server;
        }

        internal static void Unregister(string address, WebServer server)
        {
            WebServer registered;
            if (servers.TryGetValue(address, out registered) && registered == server)
            {
                servers.Remove(address);
            }
        }

        // Null when nothing of that type answers at the address.
        public T GetWebServer<T>(string address) where T : WebServer
        {
            WebServer server;
            servers.TryGetValue(address, out server);
            return server as T;
        }
    }
}
