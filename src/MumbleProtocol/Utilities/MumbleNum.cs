/*
 * Encodes and decodes variable-length unsigned integers whose first-byte prefix bits select a
 * total length of 1, 2, 3, 4, 5 or 9 bytes, with the value big-endian after the prefix.
 */
using System;

namespace ColabClient
{
    public class MumbleNum
    {
	  public UInt64 Value;

	 

	  /// <summary>
	  /// Returns the number of bytes consumed; for 0x81 0x2C the 10 prefix leaves 0x01 as the high
	  /// bits, giving 0x012C = 300 and a return of 2. Any first byte from 0xF4 upward falls to the
	  /// last branch, which reads eight following bytes.
	  /// </summary>
	  public static int getValue(byte[] buf, int offset, out UInt64 seq)
	  {
			byte i = buf[offset];
			if ((i & 0x80) == 0x00)
			{
				 seq = buf[offset];
				 return 1;
			}
			else if ((i & 0xC0) == 0x80)
			{
				 i -= 0x80;

				 seq = buf[offset + 1];
				 seq += (uint)(i << 8);
				 return 2;
			}
			else if ((i & 0xE0) == 0xC0)
			{
				 seq = ((UInt64)(i & 0x1F) << 16) | ((UInt64)buf[offset + 1] << 8) | buf[offset + 2];
				 return 3;
			}
			else if ((i & 0xF0) == 0xE0)
			{
				 seq = ((UInt64)(i & 0x0F) << 24) | ((UInt64)buf[offset + 1] << 16) | ((UInt64)buf[offset + 2] << 8) | buf[offset + 3];
				 return 4;
			}
			else if ((i & 0xFC) == 0xF0)
			{
				 seq = ((UInt64)buf[offset + 1] << 24) | ((UInt64)buf[offset + 2] << 16) | ((UInt64)buf[offset + 3] << 8) | buf[offset + 4];
				 return 5;
			}
			else
			{
				 seq = 0;
				 for (int b = 1; b <= 8; b++) seq = (seq << 8) | buf[offset + b];
				 return 9;
			}

	  }
	  /// <summary>
	  /// Produces only the 1-, 2-, 5- and 9-byte forms; 300 becomes 0x81 0x2C, which getValue reads
	  /// back as 300.
	  /// </summary>
	  public static byte[] getBytes(UInt64 Value, bool IncludeHeaderSpace)
	  {

			// 7 bit
			if (Value < 128)
			{
				 return new byte[] { (byte)Value };
			}
			// 14 bit
			else if (Value < 16384)
			{
				 return new byte[] { (byte)(0x80 + ((Value & 0x3F00) >> 8)), (byte)(Value & 0xFF) };
			}
			else if (Value < 4294967296)
			{
				 return new byte[] { (byte)0xf0, (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
			}
			else
			{
				 return new byte[] { (byte)0xf4, (byte)(Value >> 56), (byte)(Value >> 48), (byte)(Value >> 40), (byte)(Value >> 32), (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
			}
	  }
    }
}
