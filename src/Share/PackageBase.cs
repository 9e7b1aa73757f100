/*
 * A frame to send, the reply wait in milliseconds, and a test that decides whether a datagram
 * answers it.
 */
namespace Share.Package
{
    public abstract class PackageBase
    {
        public byte[] TxData;
        public int Timeout;

        // 应答是否属于本包
        public abstract bool CheckRxData(byte[] rxData);
    }
}
