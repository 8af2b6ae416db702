/*
 * Callback signature reporting that a serial port, given by name, was added or removed.
 */
using System.IO.Ports;
using System.Management;

namespace SOLRENEX.ServiceModel.IO.Serial
{
	public delegate void SerialHandler(SerialEvent evnt, string name);

	public enum SerialEvent
	{ 
		ADD,REMOVE
	}

}
