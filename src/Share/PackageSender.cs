/*
 * Sends one package and waits for its reply. The handler is attached to the shared DataReceived
 * before sending, so a quick reply is not missed, and it is removed in finally whatever the
 * outcome. Each datagram goes through CheckRxData, and the first accepted one must beat
 * Task.Delay(Timeout); otherwise the result is false.
 */
using System;
using System.Threading.Tasks;
using Share.Net.UDP;

namespace Share.Package
{
    public class PackageSender
    {
        UDPHelper udpHelper;

        public PackageSender(UDPHelper udpHelper)
        {
            this.udpHelper = udpHelper;
        }

        // 超时内收到本包接受的应答为 true
        public async Task<bool> SendAsync(PackageBase package)
        {
            var answered = new TaskCompletionSource<bool>();
            Action<byte[]> onData = rxData =>
            {
                if (package.CheckRxData(rxData))
                {
                    answered.TrySetResult(true);
                }
            };
            udpHelper.DataReceived += onData;
            try
            {
                udpHelper.Send(package.TxData);
                return await Task.WhenAny(answered.Task, Task.Delay(package.Timeout)) == answered.Task;
            }
            finally
            {
                udpHelper.DataReceived -= onData;
            }
        }
    }
}
