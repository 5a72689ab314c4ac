/*
 * Computes an XOR check byte over a message, first stripping its frame bytes if asked.
 */
namespace Galsabex.Payments.Core.Serial
{
    public abstract class SerialPortUtils
    {
        private const byte ETX = 3;

        public enum MessageContains
        {
            NoStxEtxNorLrc,
            Stx,
            StxAndEtx,
            StxEtxAndLrc
        }

        //-------------------------------------------------------------
        public static byte CalculateLrc(ByteArray data, MessageContains messageContains)
        {
            ByteArray ba = new ByteArray(data);

            switch (messageContains)
            {
				case MessageContains.Stx:
					// Byte 0 (STX) is skipped and any trailing ETX and LRC dropped: STX 'a' 'b'
					// ETX LRC with StxEtxAndLrc gives SubArray(1, 2), "ab".
					ba = ba.SubArray(1, ba.Count - 1);
					break;
				case MessageContains.StxAndEtx:
					ba = ba.SubArray(1, ba.Count - 2);
					break;
				case MessageContains.StxEtxAndLrc:
					ba = ba.SubArray(1, ba.Count - 3);
					break;
            }

            return CalculateLrc(ba);
        }

        //-------------------------------------------------------------
        public static byte CalculateLrc(ByteArray data)
        {
            byte lrc = 0;

            foreach (byte b in data.Bytes)
            {
                lrc = (byte)(lrc ^ b);
            }

            // ETX is folded in though absent from data: "12" gives 0x31^0x32 = 0x03, then 0x00;
            // empty data gives 3.
            lrc = (byte)(lrc ^ ETX);

            return lrc;
        }
    }
}
