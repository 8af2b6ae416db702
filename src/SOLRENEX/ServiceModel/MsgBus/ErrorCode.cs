/*
 * Integer status codes carried in Message.Error and ErrorException.Error. MessageProxy treats OK
 * as success and any other value as a failure. The negative values name kinds of error.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
	public class ErrorCode
	{
		public const int UNKNOWN = 0;
		public const int OK = 1;
		public const int INFO = 2;
		public const int INVALID_SERVICE_TYPE = -9;
		public const int INVALID_SERVICE_ID = -10;
		public const int INVALID_SERVICE_NAME = -11;
		public const int INVALID_COMMAND = -12;
		public const int INVALID_PROPERTY_NAME = -13;
		public const int INVALID_PROPERTY_TYPE = -14;
		public const int INVALID_PARAM_COUNT = -17;
		public const int INVALID_PARAM_TYPE = -18;
		public const int INVALID_PARAM_RANGE = -19;
		public const int HARDWARE_FAIL = -100;

	}
}
