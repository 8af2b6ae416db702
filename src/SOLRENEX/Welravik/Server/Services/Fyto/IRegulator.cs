/*
 * Declares a regulator contract with a regulate step and a reset.
 */
namespace SOLRENEX.Welravik.Server.Services.Fyto
{
	interface IRegulator
	{
		void Regulate();
		void Reset();
	}
}
