using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Share.Crc;

namespace ASP.Package.Model
{
    /// <summary>
    /// 设备帧: 4A 79 | 命令(1) | 数据长度(2) | 数据 | CRC(2), 数值小端, CRC 为之前全部字节的 Crc16_IBM (初值 0)。
    /// 0x01 预升级: 设备类型(1) | 文件大小(4) | 文件CRC(2) | 文件名(UTF-8)
    /// 0x02 升级段: 偏移(4) | ID长度(1) | ID(ASCII) | binFlag(4) | 段
    /// 0x03 升级段: 偏移(4) | ID长度(1) | ID(ASCII) | 段
    /// 应答命令为 命令|0x80: 0x81 数据为 状态(1); 0x82、0x83 数据为 偏移(4) | 状态(1); 状态 0 为成功。
    /// </summary>
    public static class Command_4A79
    {
        /// <summary>
        /// Data is type(1), size(4), CRC(2), name. BitConverter uses host byte order, which matches
        /// the little-endian layout only on little-endian hosts.
        /// </summary>
        public static byte[] PreUpgradePackage(byte devType, string fileName, int fileSize, ushort fileCrc)
        {
            return Pack(0x01, new[] { devType }.Concat(BitConverter.GetBytes(fileSize)).Concat(BitConverter.GetBytes(fileCrc)).Concat(Encoding.UTF8.GetBytes(fileName)).ToArray());
        }

        public static byte[] UpgradePackage1(byte[] segment, int offset, string devID, byte[] binFlag)
        {
            return Pack(0x02, SegmentHead(offset, devID).Concat(binFlag).Concat(segment).ToArray());
        }

        public static byte[] UpgradePackage2(byte[] segment, int offset, string devID)
        {
            return Pack(0x03, SegmentHead(offset, devID).Concat(segment).ToArray());
        }

        static IEnumerable<byte> SegmentHead(int offset, string devID)
        {
            // Encoding.ASCII gives one byte per char, so the length byte matches the ID bytes. An
            // ID longer than 255 chars wraps in the cast.
            return BitConverter.GetBytes(offset).Concat(new[] { (byte)devID.Length }).Concat(Encoding.ASCII.GetBytes(devID));
        }

        public static byte[] Pack(byte command, byte[] data)
        {
            // Example: UpgradePackage2 with 8 bytes and ID "0001" has data 4+1+4+8=17, so the
            // frame is 3+2+17+2=24 bytes.
            var frame = new byte[] { 0x4A, 0x79, command }.Concat(BitConverter.GetBytes((ushort)data.Length)).Concat(data).ToArray();
            return frame.Concat(BitConverter.GetBytes(Crc16_IBM.CalcCrc(frame, 0))).ToArray();
        }

        // 帧头、长度、CRC 正确时返回数据, 否则 null
        public static byte[] Unpack(byte[] frame, out byte command)
        {
            command = 0;
            // 7 is the header, command, length and CRC. The length must match exactly, so trailing
            // bytes reject the frame.
            if (frame.Length < 7 || frame[0] != 0x4A || frame[1] != 0x79 || BitConverter.ToUInt16(frame, 3) != frame.Length - 7
                || BitConverter.ToUInt16(frame, frame.Length - 2) != Crc16_IBM.CalcCrc(frame.Take(frame.Length - 2).ToArray(), 0))
            {
                return null;
            }
            command = frame[2];
            return frame.Skip(5).Take(frame.Length - 7).ToArray();
        }
    }
}
