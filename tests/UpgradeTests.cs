using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ASP.Package.Model;
using Share.Crc;
using Share.Net.UDP;
using Share.Package;
using Stubs;
using Xunit;

namespace ASP.Tests
{
    // 共用 8000 端口, 所以都在一个类里
    public class UpgradeTests : IDisposable
    {
        string programFile = Path.GetTempFileName();
        string receivedFile = Path.GetTempFileName();
        DeviceStandIn device;

        public UpgradeTests()
        {
            device = new DeviceStandIn("0001", receivedFile);
        }

        public void Dispose()
        {
            device.Close();
        }

        // 像 Form1 那样连接, 升级, 记下事件直到最后的 ProgressChanged(0)
        List<string> Run(Func<UDPHelper, PackageSender, UpgradeBase> create, int fileSize, string devID = "0001", bool stop = false)
        {
            var fileBytes = new byte[fileSize];
            // Seeding with the size makes the contents repeatable for each size, so runs of the
            // same test send the same bytes.
            new Random(fileSize).NextBytes(fileBytes);
            File.WriteAllBytes(programFile, fileBytes);
            var udpComm = new UDPHelper();
            var upgrade = create(udpComm, new PackageSender(udpComm));
            var events = new List<string>();
            var done = new TaskCompletionSource<bool>();
            upgrade.UpgradeSuccessed = () => events.Add("succeeded");
            upgrade.UpgradeFailed = () => events.Add("failed");
            upgrade.ProgressChanged = value =>
            {
                events.Add(value.ToString());
                // With stop set, the first progress event pauses the upgrade and every later one
                // clears the pause again.
                upgrade.PauseUpgrade = stop && events.Count == 1;
                // A progress value of 0 is taken as the end marker, and each expected sequence
                // ends with it.
                if (value == 0)
                {
                    done.TrySetResult(true);
                }
            };
            upgrade.UpgradeProgram(new Device { IpAddr_s = "127.0.0.1", DeviceID_s = devID, DevType_b = 7 }, programFile);
            if (stop)
            {
                // Half a second gives a paused upgrade time to show it sends nothing more;
                // Assert.Single checks that only the first progress value arrived.
                Thread.Sleep(500);
                Assert.Single(events);
                upgrade.StopUpgrade();
            }
            // The result of Wait is ignored. If 0 never comes, Run returns after 5 s with whatever
            // it recorded, which the under-4096 test depends on; that test takes the full 5 s.
            done.Task.Wait(5000);
            return events;
        }

        [Fact]
        public void Upgrade1SendsTheFileInSegments()
        {
            Assert.Equal(new[] { "39", "78", "100", "succeeded", "0" }, Run((u, s) => new Upgrade1(u, s), 1300));
            Assert.Equal(File.ReadAllBytes(programFile), File.ReadAllBytes(receivedFile));
        }

        [Fact]
        public void Upgrade2SendsTheFileWithItsBinFlag()
        {
            Assert.Equal(new[] { "20", "40", "61", "81", "100", "succeeded", "0" }, Run((u, s) => new Upgrade2(u, s), 5000));
            var fileBytes = File.ReadAllBytes(programFile);
            Assert.Equal(fileBytes, File.ReadAllBytes(receivedFile));
            Assert.Equal(fileBytes.Skip(4092).Take(4), device.BinFlag);
        }

        [Fact]
        public void Upgrade2IgnoresAFileUnder4096Bytes()
        {
            Assert.Empty(Run((u, s) => new Upgrade2(u, s), 4095));
            Assert.Null(device.Image);
        }

        [Fact]
        public void UnansweredSegmentFailsTheUpgrade()
        {
            Assert.Equal(new[] { "39", "failed", "0" }, Run((u, s) => new Upgrade1(u, s), 1300, "0002"));
        }

        [Fact]
        public void StopWhilePausedFailsTheUpgrade()
        {
            Assert.Equal(new[] { "39", "78", "failed", "0" }, Run((u, s) => new Upgrade1(u, s), 1300, stop: true));
            Assert.Equal(new[] { "20", "40", "failed", "0" }, Run((u, s) => new Upgrade2(u, s), 5000, stop: true));
        }

        [Fact]
        public void FramesAreChecked()
        {
            // 0xBB3D is the standard check value for this CRC over ASCII "123456789".
            Assert.Equal(0xBB3D, Crc16_IBM.CalcCrc(Encoding.ASCII.GetBytes("123456789"), 0));
            var package = new UpgradePackage { TxData = Command_4A79.UpgradePackage2(new byte[8], 512, "0001") };
            var answer = Command_4A79.Pack(0x83, BitConverter.GetBytes(512).Concat(new byte[] { 0 }).ToArray());
            Assert.True(package.CheckRxData(answer));
            // This frame is valid but echoes offset 0 instead of the sent 512, so it is rejected.
            Assert.False(package.CheckRxData(Command_4A79.Pack(0x83, BitConverter.GetBytes(0).Concat(new byte[] { 0 }).ToArray())));
            // Flipping a data byte without recomputing the CRC makes Unpack return null. command
            // stays 0, so the reply is rejected.
            answer[5] ^= 1;
            Assert.False(package.CheckRxData(answer));
        }
    }
}
