/*
 * Maps a parameter type's integer value to its byte width, by position in the table. STRING,
 * BYTEARRAY and UNKNOWN map to 0. There are 10 entries, so a higher value throws
 * IndexOutOfRangeException. The constants are compile-time values, so declaring them after the
 * array works.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
	public static class ParamSize
	{
		public static int Get(ParamType type)
		{
			return size[(int)type];
		}

		private static readonly int[] size = { UNKNOWN, INT32, DOUBLE, STRING, BYTEARRAY, LONG, BOOL, BYTE, INT16, FLOAT };
		private const int UNKNOWN = 0;
		private const int INT32 = 4;
		private const int DOUBLE = 8;
		private const int STRING = 0;
		private const int BYTEARRAY = 0;
		private const int LONG = 8;
		private const int BOOL = 1;
		private const int BYTE = 1;
		private const int INT16 = 2;
		private const int FLOAT = 4;
	}
}
