namespace iMX.Structs
{
    /// <summary>
    /// One queued protocol command: an identifier plus optional extra payload bytes.
    /// </summary>
    internal struct Command
    {
        public byte Id;
        public byte[] AuxData;

        public Command(byte id, byte[] auxData)
        {
            Id = id;
            AuxData = auxData;
        }
    }
}
