/*
 * Converts between an integer value and a double, in both directions.
 */
namespace SOLRENEX.Welravik.Server.Services.PLC.Properties
{
    public interface IConverter
    {
        double ToDouble(int value);
        int ToValue(double value);
    }
}
