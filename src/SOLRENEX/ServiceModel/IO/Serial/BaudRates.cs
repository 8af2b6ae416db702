/*
 * Named serial line speeds as plain int constants, suitable for a serial port's BaudRate.
 */
using System.IO.Ports;

namespace SOLRENEX.ServiceModel.IO.Serial
{
	public static class BaudRates
	{
		public const int Speed9600   = 9600;
		public const int Speed19200  = 19200;
		public const int Speed28800  = 28800;
		public const int Speed115200 = 115200;
	}
}
