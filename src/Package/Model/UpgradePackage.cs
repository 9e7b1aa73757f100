/*
 * Accepts the reply to the segment in TxData only if it carries the sent command with 0x80 set,
 * echoes the 4-byte offset at TxData bytes 5–8, and has status 0. A failed unpack leaves command
 * 0, which never matches, so the null data is not touched.
 */
using System.Linq;
using Share.Package;

namespace ASP.Package.Model
{
    public class UpgradePackage : PackageBase
    {
        // 须为本命令的应答, 带本段偏移, 状态 0
        public override bool CheckRxData(byte[] rxData)
        {
            var data = Command_4A79.Unpack(rxData, out byte command);
            return command == (TxData[2] | 0x80) && data.Length == 5 && data.Take(4).SequenceEqual(TxData.Skip(5).Take(4)) && data[4] == 0;
        }
    }
}
