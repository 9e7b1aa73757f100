/*
 * Computes the reflected CRC-16 bit by bit, starting from the crc passed in, so a result can be
 * fed back to carry on over more data. Started from 0, it gives 0xBB3D for "123456789", as the
 * tests assert.
 */
namespace Share.Crc
{
    public static class Crc16_IBM
    {
        // CRC-16/IBM, 多项式 0x8005 反转为 0xA001
        public static ushort CalcCrc(byte[] data, ushort crc)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            return crc;
        }
    }
}
