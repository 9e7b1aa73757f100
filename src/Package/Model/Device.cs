/*
 * Carries the IP text, device ID and type byte that Form1 passes to an upgrade.
 */
namespace ASP.Package.Model
{
    public class Device
    {
        public string IpAddr_s;
        public string DeviceID_s;
        public byte DevType_b;
    }
}
