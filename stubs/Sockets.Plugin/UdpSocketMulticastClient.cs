// Replacement for rda.SocketsForPCL (Sockets.Plugin): real UDP multicast over System.Net.Sockets,
// with the members that BrareVia's Login calls.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin.Abstractions
{
    public class UdpSocketMessageReceivedEventArgs : EventArgs
    {
        public UdpSocketMessageReceivedEventArgs(string remoteAddress, string remotePort, byte[] byteData)
        {
            RemoteAddress = remoteAddress;
            RemotePort = remotePort;
            ByteData = byteData;
        }

        public string RemoteAddress { get; }
        public string RemotePort { get; }
        public byte[] ByteData { get; }
    }
}

namespace Sockets.Plugin
{
    public class UdpSocketMulticastClient : IDisposable
    {
        UdpClient client;
        IPEndPoint group;

        public int TTL { get; set; } = 1;

        public event EventHandler<UdpSocketMessageReceivedEventArgs> MessageReceived;

        public Task JoinMulticastGroupAsync(string multicastAddress, int port)
        {
            client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            group = new IPEndPoint(IPAddress.Parse(multicastAddress), port);
            client.JoinMulticastGroup(group.Address, TTL);
            Task.Run(() => Receive(client));
            return Task.CompletedTask;
        }

        async Task Receive(UdpClient from)
        {
            try
            {
                while (true)
                {
                    var result = await from.ReceiveAsync().ConfigureAwait(false);
                    MessageReceived?.Invoke(this, new UdpSocketMessageReceivedEventArgs(
                        result.RemoteEndPoint.Address.ToString(), result.RemoteEndPoint.Port.ToString(), result.Buffer));
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        public async Task SendMulticastAsync(byte[] data) => await client.SendAsync(data, data.Length, group).ConfigureAwait(false);

        public Task DisconnectAsync()
        {
            client?.DropMulticastGroup(group.Address);
            return Task.CompletedTask;
        }

        public void Dispose() => client?.Dispose();
    }
}
