/*
 * Accepts a reply only when it is a valid 0x81 frame whose single status byte is 0. A bad frame
 * leaves command 0, so the null data is never read.
 */
using Share.Package;

namespace ASP.Package.Model
{
    public class PreUpgradePackage : PackageBase
    {
        public override bool CheckRxData(byte[] rxData)
        {
            var data = Command_4A79.Unpack(rxData, out byte command);
            return command == 0x81 && data.Length == 1 && data[0] == 0;
        }
    }
}
