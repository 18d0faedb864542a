/*
 * Names the FromID and ToID pair of a requester once the mediator has sent it its partner's
 * address.
 */
using System;
using System.Net.Sockets;
namespace VPNMediator
{
	public class MediatorExchangeDataArgs : System.EventArgs
	{
		private string m_FromID;
		private string m_ToID;
		internal MediatorExchangeDataArgs(string FromID, string ToID) 
		{
			this.m_FromID = FromID;
			this.m_ToID = ToID;
		}
		public string FromID 
		{
			get{ return this.m_FromID; }
		}
		public string ToID 
		{
			get{ return this.m_ToID; }
		}
	}
}
