/*
 * Runs a UDP rendezvous service: a peer sends a three-line text request naming itself, the peer it
 * wants and a data string, and gets back the address, port and data of a matching registered peer.
 * Start binds the socket, arms a one-second timer and begins an asynchronous receive.
 * receiveCallback records or refreshes the sender in m_Peers, looks for a partner and starts a
 * send whose completion runs sendCallback. The timer callback and receiveCallback run on different
 * threads and share m_Peers under a lock. Stop clears continueListening so the receive loop is not
 * re-armed, then closes the timer and the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
namespace VPNMediator
{
	public class Mediator
	{
		/// <summary>
		/// The one UDP socket used both to receive requests and to send replies; Start creates it
		/// and Stop closes it.
		/// </summary>
		Socket m_Connector = null;
		/// <summary>
		/// Registered peers, told apart by their FromID and ToID pair; each read or write of it is
		/// made under a lock on this object.
		/// </summary>
		Peers m_Peers = new Peers();
		public delegate void MediatorConnectedDelegate(object sender, MediatorConnectedArgs Args);
		public delegate void MediatorDisconnectedDelegate(object sender, MediatorDisconnectedArgs Args);
		public delegate void MediatorExchangeDelegate(object sender, MediatorExchangeDataArgs Args);
		/// <summary>
		/// Fires on a thread-pool thread, so its handler takes the m_Peers lock just as the receive
		/// path does.
		/// </summary>
		System.Timers.Timer disconnectTimer = new System.Timers.Timer();
		/// <summary>
		/// Checked in the receive finally block; once Stop sets it false, no new receive is
		/// started.
		/// </summary>
		bool continueListening = true;
		int m_Port;
		SearchEnum m_Type;
		/// <summary>
		/// Age after which a registered peer is dropped, measured from its first registration.
		/// </summary>
		System.TimeSpan m_Timeout;

		public Mediator()
		{
			this.Port = 8000;
			this.Type = SearchEnum.SrchUDPSingle;
			this.Timeout = System.TimeSpan.FromSeconds(15);

			// Interval and start are set in Start, so nothing expires before Start is called.
			disconnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(disconnectTimer_Elapsed);
		}

		private void disconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (this.m_Peers)
			for (int i = 0; i < this.m_Peers.Count; i++)
			{
				// ConnectTime is carried over when a peer registers again, so a refresh does not
				// extend its life. With the 15-second default and one-second ticks, a peer is
				// removed between 15 and about 16 seconds after it first registered.
				if (DateTime.Now.Subtract(this.m_Peers[i].ConnectTime) >= Timeout)
				{
					MediatorDisconnectedArgs dca = new MediatorDisconnectedArgs(this.m_Peers[i].FromID, this.m_Peers[i].ToID);
					this.FireMediatorDisconnected(dca);
					// Decrementing i makes the loop re-check the element that shifted into this
					// slot: removing index 1 of 3 sets i to 0, the increment brings it back to 1,
					// which now holds the former index 2.
					this.m_Peers.RemoveAt(i--);
				}
			}
		}
		public void Start()
		{
			// Checks for expired peers once a second.
			disconnectTimer.Interval = 1000;
			disconnectTimer.AutoReset = true;
			disconnectTimer.Start();

			IPEndPoint ipepLocal = new IPEndPoint(IPAddress.Any, this.Port);
			this.m_Connector = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				m_Connector.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
				m_Connector.Bind(ipepLocal);
				IPEndPoint ipepSender = new IPEndPoint(IPAddress.Any, 0);

				StateObject so = new StateObject();
				so.workSocket = m_Connector;
				so.remoteEp = ipepSender;
				// remoteEp starts as any address with port 0, and EndReceiveFrom fills it with the
				// sender.
				m_Connector.BeginReceiveFrom(so.buffer, 0, StateObject.bufferSize, SocketFlags.None, ref so.remoteEp, new AsyncCallback(receiveCallback), so);
			}
			catch (System.Exception ex)
			{
				throw new System.Exception("An error occured while starting mediator.", ex);
			}
		}

		internal void receiveCallback(IAsyncResult ar)
		{
			StateObject so = (StateObject)ar.AsyncState;
			try
			{
				int bytesRead = so.workSocket.EndReceiveFrom(ar, ref so.remoteEp);
				if (bytesRead > 0)
				{
					Peer pSearching = new Peer();
					Peer pFound = new Peer();
					// Splits on CR and LF separately and drops empty pieces, so "A\r\nB\r\nhello"
					// gives A, B and hello. Pieces after the third are ignored, and a blank line
					// cannot stand for an empty field.
					string[] info = Encoding.ASCII.GetString(so.buffer, 0, bytesRead).Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					// Returning here still runs the finally block, so the next receive is armed.
					if (info.Length < 3)
						return; // incomplete request, keep listening
					pSearching.FromID = info[0];
					pSearching.ToID = info[1];
					pSearching.Data = info[2];
					pSearching.IP = ((System.Net.IPEndPoint)(so.remoteEp)).Address.ToString();
					pSearching.Port = ((System.Net.IPEndPoint)(so.remoteEp)).Port;
					bool fConnected = false;
					bool foundMatch = false;
					lock (this.m_Peers)
					{
						for (int i = 0; i < this.m_Peers.Count; i++)
						{
							// A peer is identified by its FromID and ToID together. A repeat
							// request replaces the stored entry with the fresh address, port and
							// data but keeps the first ConnectTime.
							if (m_Peers[i].FromID == pSearching.FromID && m_Peers[i].ToID == pSearching.ToID)
							{
								pSearching.ConnectTime = this.m_Peers[i].ConnectTime;
								this.m_Peers[i] = pSearching;
								fConnected = true;
							}
						}
						if (fConnected == false)
						{
							MediatorConnectedArgs cska = new MediatorConnectedArgs(pSearching);
							// Handlers see the request before it is stored and may set Allow to
							// false to keep it out of the list.
							this.FireMediatorConnected(cska);
							pSearching.ConnectTime = DateTime.Now;
							if (cska.Allow == true)
								this.m_Peers.Add(pSearching); // client is connecting for first time
						}
						Console.WriteLine("Total peers: {0}", this.m_Peers.Count.ToString());

						// Picks the first stored peer whose FromID equals the requester's ToID,
						// skipping the requester's own entry. Only the requester is answered, so
						// the other side gets its reply when it sends its own request.
						foreach (Peer p in this.m_Peers)
						{
							if (pSearching.FromID == p.FromID && pSearching.ToID == p.ToID)
								continue; // dont match with yourself
							else if (pSearching.ToID == p.FromID)
							{
								Console.WriteLine(pSearching.FromID + " is searching for " + p.FromID);
								pFound = p;
								foundMatch = true;
								break;
							}
						}
					}
					if (foundMatch == true)
					{
						// send initial connection information
						so.m_peer = pSearching;
						// The reply goes to the address the request came from, as this socket saw
						// it; the m_peer set above is what sendCallback reads to name the pair in
						// its event.
						System.Net.IPEndPoint ep = new IPEndPoint(System.Net.IPAddress.Parse(pSearching.IP), pSearching.Port);
						EndPoint eps = ep;

						// Reply layout: two NUL characters, then the partner's IP, CRLF, its port,
						// CRLF and its data string.
						string strPayload = "\0\0" + pFound.IP + "\r\n" + pFound.Port + "\r\n" + pFound.Data;
						byte[] bytSearching = Encoding.ASCII.GetBytes(strPayload);

						so.workSocket.BeginSendTo(bytSearching, 0, bytSearching.Length, SocketFlags.None, eps, new AsyncCallback(sendCallback), so);
					}
				}
			}
			catch (System.Exception ex)
			{
				// Errors, including those raised when Stop closes the socket, are only logged.
				Console.WriteLine("Failed to receive data: " + ex.Message);
			}
			finally
			{
				// Re-arms after every outcome, including the early return and errors, as long as
				// Stop has not run.
				if (this.continueListening)
				{
					IPEndPoint ipepSender = new IPEndPoint(IPAddress.Any, 0);
					EndPoint eps = ipepSender;
					m_Connector.BeginReceiveFrom(so.buffer, 0, StateObject.bufferSize, SocketFlags.None, ref eps, new AsyncCallback(receiveCallback), so);
				}
			}
		}
		internal void sendCallback(IAsyncResult ar)
		{
			StateObject so = (StateObject)ar.AsyncState;
			// The pair named in the event comes from m_peer, which receiveCallback sets just
			// before the send.
			Peer src = so.m_peer;
			try
			{
				int bytesSent = so.workSocket.EndSendTo(ar);
				Console.WriteLine("{0} bytes sent to {1}:{2}", bytesSent, ((System.Net.IPEndPoint)so.remoteEp).Address.ToString(), ((System.Net.IPEndPoint)so.remoteEp).Port.ToString());
				MediatorExchangeDataArgs eda = new MediatorExchangeDataArgs(src.FromID, src.ToID);
				// MediatorExchange fires only after EndSendTo succeeds.
				this.FireMediatorExchange(eda);
			}
			catch (System.Exception ex)
			{
				Console.WriteLine("Unable to send: " + ex.Message);
			}
		}

		/// <summary>
		/// Raised from receiveCallback's try block, so an exception from a handler ends that
		/// request: it is logged and no reply is sent.
		/// </summary>
		internal void FireMediatorConnected(MediatorConnectedArgs Args)
		{
			if (MediatorConnected != null)
			{
				try
				{
					MediatorConnected(this, Args);
				}
				catch (System.Exception ex)
				{
					throw ex;
				}
			}
		}
		/// <summary>
		/// Raised from the timer callback for each expired peer while m_Peers is locked.
		/// </summary>
		internal void FireMediatorDisconnected(MediatorDisconnectedArgs Args)
		{
			if (MediatorDisconnected != null)
			{
				try
				{
					MediatorDisconnected(this, Args);
				}
				catch (System.Exception ex)
				{
					throw ex;
				}
			}
		}
		/// <summary>
		/// Raised from sendCallback once a reply has been sent.
		/// </summary>
		internal void FireMediatorExchange(MediatorExchangeDataArgs Args)
		{
			if (MediatorExchange != null)
			{
				try
				{
					MediatorExchange(this, Args);
				}
				catch (System.Exception ex)
				{
					throw ex;
				}
			}
		}
		public int Port
		{
			get { return this.m_Port; }
			set { this.m_Port = value; }
		}
		public SearchEnum Type
		{
			get { return this.m_Type; }
			set { this.m_Type = value; }
		}
		public System.TimeSpan Timeout
		{
			get { return this.m_Timeout; }
			set { this.m_Timeout = value; }
		}
		/// <summary>
		/// These overloads set the options and then run the same parameterless Start.
		/// </summary>
		public void Start(int port)
		{
			this.Port = port;
			this.Start();
		}
		public void Start(int port, SearchEnum type)
		{
			this.Port = port;
			this.Type = type;
			this.Start();
		}
		/// <summary>
		/// Closing the socket makes the pending receive complete with an error, which the callback
		/// logs. continueListening is cleared first so that callback does not start another
		/// receive.
		/// </summary>
		public void Stop()
		{
			this.continueListening = false;
			disconnectTimer.Stop();
			disconnectTimer.Close();
			m_Connector.Close();
		}
		public event MediatorConnectedDelegate MediatorConnected;
		public event MediatorDisconnectedDelegate MediatorDisconnected;
		public event MediatorExchangeDelegate MediatorExchange;
	}

	/// <summary>
	/// Receive state passed to each asynchronous call. The one instance created in Start is reused
	/// for every later receive and for the sends started from it.
	/// </summary>
	internal class StateObject
	{
		/// <summary>
		/// Upper bound on the bytes read from one datagram.
		/// </summary>
		internal const int bufferSize = 32768;
		internal Socket workSocket = null;
		internal EndPoint remoteEp = null;
		internal Peer m_peer = null;
		internal byte[] buffer = new byte[bufferSize];
	}
}
