// 设备的替身 (stand-in), 不是真实设备: 在 127.0.0.1:8000 上应答 Command_4A79 帧, 供试用和测试。
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ASP.Package.Model;
using Share.Crc;

namespace Stubs
{
    public class DeviceStandIn
    {
        UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8000));
        string deviceID;
        string outputFile;
        ushort fileCrc;

        public byte[] Image;
        public byte[] BinFlag;

        public DeviceStandIn(string deviceID, string outputFile)
        {
            this.deviceID = deviceID;
            this.outputFile = outputFile;
            Task.Run(ReceiveLoop);
        }

        public void Close()
        {
            udpClient.Close();
        }

        async Task ReceiveLoop()
        {
            while (true)
            {
                UdpReceiveResult result;
                try
                {
                    result = await udpClient.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                var reply = Answer(result.Buffer);
                if (reply != null)
                {
                    udpClient.Send(reply, reply.Length, result.RemoteEndPoint);
                }
            }
        }

        byte[] Answer(byte[] frame)
        {
            var data = Command_4A79.Unpack(frame, out byte command);
            if (data == null)
            {
                return null;
            }
            if (command == 0x01)
            {
                Image = new byte[BitConverter.ToInt32(data, 1)];
                fileCrc = BitConverter.ToUInt16(data, 5);
                Console.WriteLine($"Device type {data[0]}, file {Encoding.UTF8.GetString(data, 7, data.Length - 7)}, {Image.Length} bytes");
                return Command_4A79.Pack(0x81, new byte[] { 0 });
            }
            int start = 5 + data[4];
            if (Encoding.ASCII.GetString(data, 5, data[4]) != deviceID)
            {
                return null;
            }
            if (command == 0x02)
            {
                BinFlag = data.Skip(start).Take(4).ToArray();
                start += 4;
            }
            int offset = BitConverter.ToInt32(data, 0);
            Array.Copy(data, start, Image, offset, data.Length - start);
            byte status = 0;
            if (offset + data.Length - start == Image.Length)
            {
                if (Crc16_IBM.CalcCrc(Image, 0) != fileCrc)
                {
                    status = 1;
                }
                else
                {
                    Console.WriteLine($"CRC {fileCrc:X4} right, image written to {outputFile}");
                    File.WriteAllBytes(outputFile, Image);
                }
            }
            return Command_4A79.Pack((byte)(command | 0x80), BitConverter.GetBytes(offset).Concat(new[] { status }).ToArray());
        }

        static void Main(string[] args)
        {
            new DeviceStandIn(args[0], args[1]);
            Console.WriteLine($"Device {args[0]} on 127.0.0.1:8000, Ctrl+C to quit");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
