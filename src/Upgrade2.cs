/*
 * Sends a firmware file to a device over UDP in 1024-byte chunks. The first chunk is built with
 * UpgradePackage1 and carries a 4-byte flag taken from the file itself. UpgradeProgram rejects
 * files under 4096 bytes, sends the pre-upgrade announcement, extracts the flag and runs
 * Upgrading. Upgrading sends chunk by chunk with one retry each, checking the shared isUpgrading
 * and pauseUpgrade flags after every send.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Share.Package;
using Share.Crc;
using ASP.Package.Model;
using Share.Net.UDP;
using System.Net;

namespace ASP
{
    public class Upgrade2 : UpgradeBase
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

        public Upgrade2(UDPHelper udpComm, PackageSender udpSender)
        {
            this.udpComm = udpComm;
            this.udpSender = udpSender;
        }

        /// <summary>
        /// For a 5000-byte file, five chunks go out: four of 1024 bytes and one of 904. Progress
        /// reports 20, 40, 61, 81 and 100. The method returns false on a double send failure or a
        /// stop.
        /// </summary>
        async Task<bool> Upgrading(byte[] fileBytes, string devID, byte[] binFlag, IPEndPoint dstIPEndPoint)
        {
            int offset = 0;
            int fileSize = fileBytes.Length;

            int timeout = 1000;
            udpComm.Connect(dstIPEndPoint);
            int fileIndex = 0;    //动态数组下标
            while (fileIndex * 1024 < fileBytes.Length)
            {

                var segmentBytes = fileBytes.Skip(fileIndex * 1024).Take(1024).ToArray();
                byte[] txData;
                // Only the first chunk, at offset 0, uses UpgradePackage1 with binFlag; every
                // later chunk uses UpgradePackage2.
                if (fileIndex == 0)
                {
                    txData = Command_4A79.UpgradePackage1(segmentBytes, offset, devID, binFlag);
                }
                else
                {
                    txData = Command_4A79.UpgradePackage2(segmentBytes, offset, devID);
                }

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

                if (!isUpgrading)
                    return false;

                // StopUpgrade clears pauseUpgrade, so a stop releases this wait. One more chunk is
                // then sent before the isUpgrading check returns false.
                while (pauseUpgrade)
                {
                    await Task.Delay(1);
                }
                await Task.Delay(1);

                /*更新序号*/
                ++fileIndex;

            }

            return true;
        }

        public override void StopUpgrade()
        {
            pauseUpgrade = false;
            isUpgrading = false;
        }

        public override async void UpgradeProgram(Device devSel, string pathFileName)
        {
            if (isUpgrading)
                return;

            ReadFile(pathFileName, out string fileName, out byte[] fileAllBytes, out int fileSize, out ushort fileCrc);
            // Files under 4096 bytes end the call silently, so no success, failure or progress
            // callback fires.
            if (fileAllBytes.Length < 4096)
            {
                return;
            }
            IPEndPoint dstIPEndPoint = new IPEndPoint(IPAddress.Parse(devSel.IpAddr_s), 8000);
            if (!await PreUpgrade(udpComm, udpSender, devSel, fileName, fileSize, fileCrc, dstIPEndPoint))
            {
                return;
            }

            // binFlag is bytes 4092 to 4095, the last four of the file's first 4096 bytes. They
            // lie inside the fourth chunk, yet are also sent with the first chunk.
            byte[] binFlag = fileAllBytes.Length < 4096 ? new byte[4] : fileAllBytes.Skip(4092).Take(4).ToArray();

            pauseUpgrade = false;
            isUpgrading = true;
            if (await Upgrading(fileAllBytes, devSel.DeviceID_s, binFlag, dstIPEndPoint))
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
