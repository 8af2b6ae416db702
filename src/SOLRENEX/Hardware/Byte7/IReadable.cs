namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// Value that Byte7Service reads from the bus in its loop
    /// </summary>
    public interface IReadable
    {
        /// <summary>
        /// ReadSettings may just repeat ReadValue, as Light does.
        /// </summary>
        void ReadValue();
        void ReadSettings();
    }
}
