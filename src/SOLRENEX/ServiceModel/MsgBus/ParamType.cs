/*
 * Type tags for message parameters; UNKNOWN is 0, the enum's default value.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{	
	public enum ParamType
	{
		UNKNOWN,
		INT32,
		DOUBLE,
		STRING,
		BYTEARRAY,
		LONG,
		BOOL,
		BYTE,
		INT16,
		FLOAT
	}
}
