/*
 * EventArgs subclass that carries one public byte array, auxData.
 */
using System;

namespace TorvaVo
{
    public class RsInterfaceArgs : EventArgs
    {
        public byte[] auxData;
    }

}
