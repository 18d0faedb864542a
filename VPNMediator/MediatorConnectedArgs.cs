/*
 * Carries a newly seen peer to MediatorConnected handlers and returns their decision: Allow starts
 * true, so the peer is stored unless a handler sets it false.
 */
using System;
using System.Net.Sockets;
namespace VPNMediator
{
	public class MediatorConnectedArgs : System.EventArgs
	{
		private VPNMediator.Peer m_peer;
		private bool m_Allow = true;
		internal MediatorConnectedArgs(VPNMediator.Peer peer) 
		{
			this.m_peer = peer;
		}
		public VPNMediator.Peer Peer
		{
			get { return this.m_peer; }
		}
		public bool Allow
		{
			get {return this.m_Allow;}
			set {this.m_Allow = value;}
		}
	}
}
