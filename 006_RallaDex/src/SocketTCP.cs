/*
 * Wraps a blocking TCP client socket. setEndPoint resolves the target, Connect opens the socket,
 * Send and Read exchange bytes with fixed timeouts, and Disconnect closes the socket and clears
 * the endpoint. Calls need that order: without an endpoint Connect returns false, and without a
 * socket Send returns false and Read returns null. Socket and other exceptions are re-thrown
 * unchanged to the caller.
 */
using System;
using System.Net.Sockets;
using System.Net;

public class SocketTCP
{
    private string address = "";
    private int port = 1000;
    const int timeout = 10000;
    const int timeoutLong = 30000;

    private Socket socket = null;
    private IPEndPoint endPoint = null;
    private IPAddress ip = null;

    /// <summary>
    /// A literal IP address is used as is; any other text goes through DNS, and the first returned
    /// address is used, whose family decides the socket type in Connect.
    /// </summary>
    public bool setEndPoint(string address, int port)
    {
        this.address = address;
        this.port = port;

        try
        {
            //address是否是ip地址
            if (IPAddress.TryParse(this.address, out ip))
            {
                endPoint = new IPEndPoint(ip, this.port);
                return true;
            }
            else
            {
                IPHostEntry host = Dns.GetHostEntry(address);
                if (host != null)
                {
                    endPoint = new IPEndPoint(host.AddressList[0], port);
                    return true;
                }
                return false;
            }
        }
        catch (SocketException)
        {

            throw;
        }
        catch (Exception)
        {

            throw;
        }
    }
    public bool Connect()
    {
        try
        {
            if (endPoint != null)
            {
                //套接字实例化
                this.socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                //连接
                this.socket.Connect(endPoint);
            }
            else
            {
                return false;
            }

        }
        catch (SocketException)
        {

            throw;
        }
        catch (Exception)
        {

            throw;
        }
        try
        {
            // Connected is checked after the blocking Connect; if it is false, the socket is
            // closed and dropped so Send and Read refuse to run.
            if (this.socket.Connected)
            {
                return true;
            }
            else
            {
                this.socket.Close();
                this.socket = null;
                return false;
            }
        }
        catch (SocketException)
        {

            throw;
        }
        catch (Exception)
        {

            throw;
        }
    }

    public bool Disconnect()
    {
        try
        {
            if (this.socket != null)
            {
                this.socket.Close();
            }
            endPoint = null;
            ip = null;
            this.socket = null;
            // The return value is always false, whether or not a socket was open.
            return false;
        }
        catch (SocketException)
        {

            throw;
        }
        catch (Exception)
        {

            throw;
        }
    }

    public bool Send(byte[] sendBuffer)
    {
        try
        {
            if (this.socket == null || sendBuffer == null)
            {
                return false;
            }
            // Sends wait at most 10 seconds before failing with an exception.
            this.socket.SendTimeout = timeout;
            this.socket.Send(sendBuffer);
            return true;
        }
        catch (SocketException)
        {

            throw;
        }
        catch (Exception)
        {

            throw;
        }
    }

    public byte[] Read(bool isLongTime = false)
    {
        // At most 1024 bytes are read per call, and the result is trimmed to the bytes actually
        // received; a peer that closed the connection yields an empty array.
        byte[] readBuffer = new byte[1024];
        try
        {
            if (this.socket == null)
            {
                return null;
            }
            // isLongTime raises the receive timeout from 10 to 30 seconds.
            this.socket.ReceiveTimeout = isLongTime ? timeoutLong : timeout;
            int length = this.socket.Receive(readBuffer);
            byte[] resultBuffer = new byte[length];
            Array.Copy(readBuffer, resultBuffer, length);
            return resultBuffer;
        }
        catch (SocketException)
        {

            throw;
        }
        catch (Exception)
        {

            throw;
        }
    }
}
