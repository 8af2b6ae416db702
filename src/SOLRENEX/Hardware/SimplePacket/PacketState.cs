namespace SOLRENEX.Hardware.SimplePacket
{
    // Parser state: waiting for the length header or for the data
    public enum PacketState
    {
        HEADER,
        /// <summary>
        /// DATA lasts until the announced length is fully read, which may take several receives.
        /// </summary>
        DATA
    }
}
