/*
 * Wraps one blocking TCP client socket to a single endpoint: setEndPoint resolves the target,
 * Connect opens the socket, Send and Read exchange raw byte arrays, and Disconnect or
 * ForceDisconnect close it. Socket and endpoint are shared instance state, so calls must follow
 * that order, and after either disconnect clears the endpoint setEndPoint must run again before
 * Connect can succeed. Socket errors are rethrown to the caller rather than turned into return
 * values.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace iMX
{
	/// <summary>
	/// Classe per la gestione dei socket TCP/IP.
	/// </summary>
	class SocketTCP
	{
		/// <summary>
		/// Milliseconds applied to every Send and, by default, to Read; timeoutLong (120 s) is used
		/// when Read gets isLongTime true.
		/// </summary>
		const int timeout = 10000;
		const int timeoutLong = 120000;
		const int timeoutConnection = 2500;

		string address = "";
		int port = 1000;
		Socket socket = null;
		IPEndPoint endPoint = null;
		IPAddress ip = null;

		public bool KeepSocketOpen { get; set; } = false;

		public bool Connected {
			get {
				if (socket == null)
					return false;
				return socket.Connected;
			}
		}

		/// <summary>
		/// Imposta i dati iniziali di indirizzo IP e porta di comunicazione.
		/// </summary>
		/// <param name="address">Indirizzo IP o URL</param>
		/// <param name="port">Porta TCP</param>
		/// <returns>Ritorna se l'indirizzo ip è valido</returns>
		public bool setEndPoint(string address, int port)
		{
			this.address = address;
			this.port = port;

			try
			{
				// An IP literal is used directly; anything else goes through DNS and only the
				// first returned address is kept, so a name resolving to two addresses connects to
				// the first.
				bool res = IPAddress.TryParse(this.address, out ip);
				if (res)
				{
					endPoint = new IPEndPoint(ip, this.port);
					return true;
				}
				else
				{
					IPHostEntry IPHost = Dns.GetHostEntry(address);
					if (IPHost == null)
						return false;
					endPoint = new IPEndPoint(IPHost.AddressList[0], port);
					return true;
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
					if (socket != null)
					{
						// A socket that is still connected is reused; one that exists but has
						// dropped is replaced by a new socket.
						if (socket.Connected)
						{
							return true;
						}
					}

					//  se non esiste crea la connessione
					socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

					socket.Connect(endPoint);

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
				if (socket.Connected)
				{
					return true;
				}
				else
				{
					// A socket reporting not connected is closed and dropped so the next Connect
					// builds a fresh one.
					socket.Close();
					socket = null;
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
				// With KeepSocketOpen set nothing happens and the socket stays for reuse;
				// ForceDisconnect closes regardless. Both paths return false.
				if (socket != null && !KeepSocketOpen)
				{
					socket.Close();
					endPoint = null;
					ip = null;
					socket = null;
				}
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

		public bool ForceDisconnect ()
		{
			try
			{
				if (socket != null)
				{
					socket.Close();
					endPoint = null;
					ip = null;
					socket = null;
				}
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

		/// <summary>
		/// Funzione send di un pacchetto generico.
		/// </summary>
		/// <param name="sendBuffer">buffer in send</param>
		public bool Send(byte[] sendBuffer)
		{
			try
			{
				if (socket == null || sendBuffer == null)
					return false;
				socket.SendTimeout = timeout;
				socket.Send(sendBuffer);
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


		/// <summary>
		/// Funzione Read
		/// </summary>
		/// <returns></returns>
		public byte[] Read(bool isLongTime = false)
		{
			byte[] temp = new byte[1024];
			byte[] data;
			try
			{
				if (socket == null)
					return null;
				socket.ReceiveTimeout = isLongTime ? timeoutLong : timeout;
				// One Receive call returns what has arrived, at most 1024 bytes, so a longer reply
				// needs several Read calls; 0 received yields an empty array, and a timeout
				// surfaces as a rethrown SocketException.
				int ret = socket.Receive(temp);
				if (ret > 1024)
					ret = 1024;
				data = new byte[ret];
				Array.Copy(temp, data, ret);
				return data;
			}
			catch (System.Net.Sockets.SocketException e)
			{
				Debug.Print(e.Message);
				throw;
			}
			catch (Exception e) {
				Debug.Print(e.Message);
				throw;
			}
		}
	}
}
