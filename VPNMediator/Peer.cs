/*
 * Peer holds one registered request: its IDs, source address and port, data string and
 * registration time. The constructor stamps ConnectTime with the current time, and the mediator
 * sets it again when it stores a new peer. Peers adds a typed Add and indexer over CollectionBase,
 * which supplies the Count and RemoveAt the mediator uses while it locks and scans the list.
 */
using System;
using System.Collections;
namespace VPNMediator
{
	public class Peer
	{
		private string m_IP;
		private int m_Port;
		private string m_FromID;
		private string m_ToID;
		private string m_Data;
		private DateTime m_ConnectTime;

		public Peer()
		{
			this.ConnectTime = DateTime.Now;
		}
		public string IP
		{
			get { return this.m_IP; }
			set { this.m_IP = value; }
		}
		public int Port
		{
			get { return this.m_Port; }
			set { this.m_Port = value; }
		}
		public string FromID
		{
			get { return this.m_FromID; }
			set { this.m_FromID = value; }
		}
		public string ToID
		{
			get { return this.m_ToID; }
			set { this.m_ToID = value; }
		}
		public string Data
		{
			get { return this.m_Data; }
			set { this.m_Data = value; }
		}
		public System.DateTime ConnectTime
		{
			get { return this.m_ConnectTime; }
			set { this.m_ConnectTime = value; }
		}
	}

	public class Peers : System.Collections.CollectionBase
	{
		public int Add(Peer peer)
		{
			return List.Add(peer);
		}

		public Peer this[ int index ]  
		{
			get 
			{
				return( (Peer) List[index] );
			}
			set 
			{
				List[index] = value;
			}
		}
	}
}
