/*
 * Names the error kinds for this code: connection and data timeouts, socket failures,
 * ConnectionNak replies, command, code and parameter errors, and a final generic catch-all.
 */
namespace iMX.CustomArgs
{
    /// <summary>
    /// No values are given, so members count from 0 in declaration order. Inserting or reordering a
    /// member changes the number of every later one.
    /// </summary>
    public enum TypeError
    {
        TimeoutConnection,
        TimeoutData,
        KeyNotReceived,
        SocketGenericException,
        AccessDenied,
        AddressNotAvailable,
        ConnectionAborted, 
        ConnectionRefused, 
        Disconnecting, 
        HostDown,
        HostNotFound, 
        HostUnreachable, 
        IsConnected, 
        MessageSize, 
        NetworkDown, 
        NetworkUnreachable, 
        NoData,
        NotConnected, 
        NotInitialized, 
        Shutdown, 
        TimedOut,
        ConnectionNakOutOfTime,
        ConnectionNakSystemNotFound,
        ConnectionNakNoRegister,
        ConnectionNakSystemBusy,
        ConnectionNakSystemSleep,
        ConnectionNakPasswordError,
        ResponseNotExpected,
        NotAllowed,
        CodeError,
        CodeNotAllowed,
        OutOfTime,
        ParameterError,
        KeyError,
        CommandError,
        CommandNotValid,
        WifiNotEnabled,
        RetryCommand,
        GenericException,
    }
}
