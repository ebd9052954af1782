using System;

namespace ColabClient
{
    public class MumbleNum
    {
	  public UInt64 Value;

	 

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
			else if ((i & 0xF0) == 0xF0)
			{
				 seq = 0;
				 return 5;
			}
			else
			{
				 seq = 0;
				 return 9;
			}

	  }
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
				 return new byte[] { (byte)0xf0, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00 };
			}
			else
			{
				 return new byte[] { (byte)0xf4, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			}
	  }
    }
}
