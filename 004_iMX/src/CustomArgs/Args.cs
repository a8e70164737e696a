/*
 * Event argument classes carry a received byte buffer, an exception paired with an error kind, or
 * a download type paired with an untyped value. Each is a plain read-write property over a private
 * field.
 */
using System;

namespace iMX.CustomArgs
{
    public class BufferArgs : EventArgs
    {
        private byte[] _buff;

        public byte[] Buff
        {
            get { return _buff; }
            set { _buff = value; }
        }
    }

    public class ErrorArgs : EventArgs
    {
        private Exception _ex;
        private TypeError _err;
        public Exception Ex
        {
            get { return _ex; }
            set { _ex = value; }
        }

        public TypeError Err
        {

            get { return _err; }
            set { _err = value; }
        }
    }

    public class ValueArgs : EventArgs
    {
        private Core.EnumDownloadType _type;
        /// <summary>
        /// Untyped, so a reader must cast it back to its actual type.
        /// </summary>
        private object _value;
        public Core.EnumDownloadType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public object Value
        {

            get { return _value; }
            set { _value = value; }
        }
    }
}
