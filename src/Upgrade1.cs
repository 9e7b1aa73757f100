/*
 * Sends a firmware file to a device over UDP in 512-byte chunks. UpgradeProgram reads the file
 * through the base class and sends the pre-upgrade announcement. It then runs Upgrading, which
 * sends each chunk through the PackageSender and retries a failed send once. isUpgrading and
 * pauseUpgrade are shared with StopUpgrade and the PauseUpgrade setter, and the loop checks them
 * after each chunk, so another caller can halt or hold the transfer.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Share.Package;
using Share.Crc;
using ASP.Package.Model;
using Share.Net.UDP;

namespace ASP
{
    public class Upgrade1 : UpgradeBase
    {
        public UDPHelper udpComm;
        PackageSender udpSender;

        bool isUpgrading;
        public override bool IsUpgrading
        {
            get
            {
                return isUpgrading;
            }
        }

        bool pauseUpgrade;
        public override bool PauseUpgrade { set => pauseUpgrade = value; }

        bool isUpgraded = true;

        public Upgrade1(UDPHelper udpComm, PackageSender udpSender)
        {
            this.udpComm = udpComm;
            this.udpSender = udpSender;
        }

        public override void StopUpgrade()
        {
            pauseUpgrade = false;
            isUpgrading = false;
        }

        /// <summary>
        /// Returns false as soon as a chunk fails twice or the upgrade is stopped, and true once
        /// every chunk's send succeeds. For a 1300-byte file, chunks start at offsets 0, 512 and
        /// 1024 with lengths 512, 512 and 276, and progress reports 39, 78 and 100.
        /// </summary>
        async Task<bool> Upgrading(byte[] fileBytes, string devID, IPEndPoint dstIPEndPoint)
        {
            int offset = 0;
            int fileSize = fileBytes.Length;

            int timeout = 1000;
            udpComm.Connect(dstIPEndPoint);
            for (int i = 0; i * 512 < fileSize; ++i)
            {
                var segmentBytes = fileBytes.Skip(i * 512).Take(512).ToArray();
                var txData = Command_4A79.UpgradePackage2(segmentBytes, offset, devID);

                offset += segmentBytes.Length;
                if (offset >= fileBytes.Length)
                {
                    // Only the final chunk waits 3000 ms instead of 1000 ms.
                    timeout = 3000;
                }
                ProgressChanged?.Invoke(offset * 100 / fileSize);
                UpgradePackage package = new UpgradePackage();
                package.TxData = txData;
                package.Timeout = timeout;
                if (!await udpSender.SendAsync(package))
                {
                    //重发
                    if (!await udpSender.SendAsync(package))
                    {
                        return false;
                    }
                }

                // Checked only after a send completes, so a stop takes effect once the chunk in
                // flight is done.
                if (!isUpgrading)
                    return false;

                // Polls in 1 ms steps while paused. StopUpgrade clears pauseUpgrade, which
                // releases this wait; the loop then sends one more chunk before the isUpgrading
                // check above ends it.
                while (pauseUpgrade)
                {
                    await Task.Delay(1);
                }
                await Task.Delay(1);
            }

            return true;
        }

        public override async void UpgradeProgram(Device devSel, string pathFileName)
        {
            // A second call is ignored only once the first has passed PreUpgrade and set
            // isUpgrading.
            if (isUpgrading)
                return;
            
            ReadFile(pathFileName, out string fileName, out byte[] fileAllBytes, out int fileSize, out ushort fileCrc);
            IPEndPoint dstIPEndPoint = new IPEndPoint(IPAddress.Parse(devSel.IpAddr_s), 8000);
            if (!await PreUpgrade(udpComm, udpSender, devSel, fileName, fileSize, fileCrc, dstIPEndPoint))
            {
                return;
            }


            // Pause is cleared and the running flag set only after the announcement succeeds.
            pauseUpgrade = false;
            isUpgrading = true;
            if (await Upgrading(fileAllBytes, devSel.DeviceID_s, dstIPEndPoint))
            {
                UpgradeSuccessed?.Invoke();
            }
            else
            {
                UpgradeFailed?.Invoke();
            }
            isUpgrading = false;
            // Progress is reset to 0 after either outcome.
            ProgressChanged?.Invoke(0);
        }



    }
}
