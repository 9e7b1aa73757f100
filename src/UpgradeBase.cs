/*
 * Defines what both upgrade classes provide: read-only running state, write-only pause, stop and
 * start, and delegates for progress, success and failure. Its two helpers come first in each
 * upgrade. ReadFile loads the whole file and its CRC-16. PreUpgrade then sends an announcement
 * with the device type, name, size and CRC before any chunk is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Share.Crc;
using Share.Net.UDP;

using Share.Package;
using ASP.Package.Model;


namespace ASP
{
    abstract public class UpgradeBase
    {

        public abstract bool IsUpgrading { get; }
        public abstract bool PauseUpgrade { set; }

        /// <summary>
        /// Plain public delegate fields, so callers assign them directly. Progress receives a
        /// percentage up to 100, then 0 once a transfer ends.
        /// </summary>
        public Action<int> ProgressChanged;
        public Action UpgradeSuccessed;
        public Action UpgradeFailed;

        public abstract void UpgradeProgram(Device devSel, string pathFileName);
        public abstract void StopUpgrade();

        protected virtual async Task<bool> PreUpgrade(UDPHelper helper, PackageSender udpSender, Device devSel, string fileName, int fileSize, ushort fileCrc, IPEndPoint dstIPEndPoint)
        {
            // fileName here is the full path, because ReadFile copies pathFileName unchanged.
            byte[] txData = Command_4A79.PreUpgradePackage(devSel.DevType_b, fileName, fileSize, fileCrc);

            helper.Connect(dstIPEndPoint);
            PreUpgradePackage preUpgradePackage = new PreUpgradePackage();
            preUpgradePackage.TxData = txData;
            preUpgradePackage.Timeout = 1000;
            // A single attempt with a 1000 ms timeout and no retry, unlike the chunk sends.
            if (!await udpSender.SendAsync(preUpgradePackage))
            {
                return false;
            }

            return true;
        }

        protected virtual void ReadFile(string pathFileName, out string fileName, out byte[] fileAllBytes, out int fileSize, out ushort fileCrc)
        {
            FileStream fileStream = new FileStream(pathFileName, FileMode.Open, FileAccess.Read);
            BinaryReader binaryReader = new BinaryReader(fileStream);

            fileName = pathFileName;
            // The file length is cast to int, and the whole file is read in one ReadBytes call.
            fileSize = (int)fileStream.Length;

            fileAllBytes = binaryReader.ReadBytes(fileSize);
            fileCrc = Crc16_IBM.CalcCrc(fileAllBytes, 0);
            fileStream.Close();
            binaryReader.Close();
        }
    }
}
