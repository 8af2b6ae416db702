/*
 * Integer command codes for services: open and close, obsolete typed setters, refresh, an untyped
 * set-variable command, and ping.
 */
using System;

namespace SOLRENEX.ServiceModel.MsgBus
{
  public static class ServiceCommand
  {    
	public const int OPEN  = 1;
	public const int CLOSE = 2;

  [Obsolete]
  public const int SET_BOOL = 3;

  [Obsolete]
  public const int SET_INT  = 4;

  [Obsolete]
  public const int SET_LONG = 5;

  [Obsolete]
  public const int SET_TEXT = 6;


  public const int REFRESH     = 7;
	public const int REFRESH_ALL = 8;

	public const int SET_VAR = 9;

	/// <summary>
	/// PING is 1000, well apart from the 1 to 9 range used by the other codes.
	/// </summary>
	public const int PING = 1000;
  }
}
