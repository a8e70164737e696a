namespace iMX.Structs
{
    /// <summary>
    /// One queued protocol command: an identifier plus optional extra payload bytes, or an object
    /// (AuxObject) that Core turns into payload bytes and hands back with the reply event.
    /// </summary>
    public struct Command
    {
        public byte Id;
        public byte[] AuxData;
        public object AuxObject;

        public Command(byte id, byte[] auxData)
        {
            Id = id;
            AuxData = auxData;
            AuxObject = null;
        }
    }
}
