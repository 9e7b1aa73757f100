/*
 * Owns one UDP socket on a port the OS picks and starts an endless receive loop from the
 * constructor. Connect only stores the endpoint that Send targets and that incoming datagrams must
 * come from. Until Connect is called that endpoint is null, so Equals rejects every datagram.
 * Catching SocketException keeps the loop running instead of ending its task.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Share.Net.UDP
{
    public class UDPHelper
    {
        UdpClient udpClient = new UdpClient(0);
        IPEndPoint remoteEndPoint;

        public Action<byte[]> DataReceived;

        public UDPHelper()
        {
            Task.Run(ReceiveLoop);
        }

        // 只记下目的地址, 套接字不连接
        public void Connect(IPEndPoint remoteEndPoint)
        {
            this.remoteEndPoint = remoteEndPoint;
        }

        public void Send(byte[] data)
        {
            udpClient.Send(data, data.Length, remoteEndPoint);
        }

        async Task ReceiveLoop()
        {
            while (true)
            {
                try
                {
                    var result = await udpClient.ReceiveAsync();
                    if (result.RemoteEndPoint.Equals(remoteEndPoint))
                    {
                        DataReceived?.Invoke(result.Buffer);
                    }
                }
                catch (SocketException)
                {
                    //设备不在时的端口不可达
                }
            }
        }
    }
}
