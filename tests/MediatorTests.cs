/*
 * Tests VPNMediator.Mediator over loopback UDP. Each peer sends "from\r\nto\r\ndata" to the
 * mediator's port. Once two peers have named each other, a peer's request is answered with two NUL
 * characters followed by the other peer's address, port and data, each separated by CRLF. Each
 * test starts a mediator on a free port and stops it at the end, and drives it with two client
 * sockets. The tests check the exchange count, a MediatorConnected handler refusing a peer, the
 * timeout that drops a peer, a throwing handler, and a request without data.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VPNMediator;
using Xunit;

namespace Tests
{
    public class MediatorTests
    {
        static int FreeUdpPort()
        {
            // The socket is closed on return, so the port is free but could in principle be taken
            // again before the mediator binds it.
            using (var s = new UdpClient(0)) return ((IPEndPoint)s.Client.LocalEndPoint).Port;
        }

        static UdpClient Peer()
        {
            var c = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // With a 1.5-second timeout, Receive returns null when nothing arrives instead of
            // blocking the test.
            c.Client.ReceiveTimeout = 1500;
            return c;
        }

        static void Send(UdpClient c, int port, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            c.Send(b, b.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        static string Receive(UdpClient c)
        {
            IPEndPoint from = null;
            try { return Encoding.ASCII.GetString(c.Receive(ref from)); }
            catch (SocketException) { return null; }
        }

        [Fact]
        public void PeersThatNameEachOtherGetEachOthersAddressAndData()
        {
            int port = FreeUdpPort();
            var m = new Mediator();
            int exchanges = 0;
            m.MediatorExchange += (s, e) => Interlocked.Increment(ref exchanges);
            m.Start(port);
            using (UdpClient a = Peer(), b = Peer())
            {
                Send(a, port, "A\r\nB\r\nhello");
                // The pause lets the mediator register A before B's request arrives.
                Thread.Sleep(200);
                Send(b, port, "B\r\nA\r\nworld");
                int aPort = ((IPEndPoint)a.Client.LocalEndPoint).Port;
                // b's answer carries A's loopback address, A's port and A's data after the two NUL
                // characters.
                Assert.Equal("\0\0127.0.0.1\r\n" + aPort + "\r\nhello", Receive(b));
                // A sent its first request before B existed, so A must ask again to get B's
                // details.
                Send(a, port, "A\r\nB\r\nhello");
                int bPort = ((IPEndPoint)b.Client.LocalEndPoint).Port;
                Assert.Equal("\0\0127.0.0.1\r\n" + bPort + "\r\nworld", Receive(a));
            }
            Thread.Sleep(200);
            // Each answered request raises one MediatorExchange, which gives two here.
            Assert.Equal(2, exchanges);
            m.Stop();
        }

        [Fact]
        public void RefusedPeerIsNotRegistered()
        {
            int port = FreeUdpPort();
            var m = new Mediator();
            // Refusing every request from A keeps A unregistered, so B's request matches nobody
            // and gets no answer.
            m.MediatorConnected += (s, e) => e.Allow = e.Peer.FromID != "A";
            m.Start(port);
            using (UdpClient a = Peer(), b = Peer())
            {
                Send(a, port, "A\r\nB\r\nhello");
                Thread.Sleep(200);
                Send(b, port, "B\r\nA\r\nworld");
                Assert.Null(Receive(b));
            }
            m.Stop();
        }

        [Fact]
        public void PeerIsDroppedAfterTimeout()
        {
            int port = FreeUdpPort();
            var m = new Mediator();
            // With a 1-second timeout, the 2.6-second pause gives the mediator time to drop A and
            // report "A>B".
            m.Timeout = TimeSpan.FromSeconds(1);
            string dropped = null;
            m.MediatorDisconnected += (s, e) => dropped = e.FromID + ">" + e.ToID;
            m.Start(port);
            using (UdpClient a = Peer(), b = Peer())
            {
                Send(a, port, "A\r\nB\r\nhello");
                Thread.Sleep(2600);
                Assert.Equal("A>B", dropped);
                Send(b, port, "B\r\nA\r\nworld");
                Assert.Null(Receive(b));
            }
            m.Stop();
        }

        [Fact]
        public void FailingHandlerLeavesTheMediatorListening()
        {
            int port = FreeUdpPort();
            var m = new Mediator();
            int connected = 0;
            // Only the first MediatorConnected call throws. The later A and B requests must still
            // be served.
            m.MediatorConnected += (s, e) => { if (Interlocked.Increment(ref connected) == 1) throw new InvalidOperationException("handler failed"); };
            m.Start(port);
            using (UdpClient a = Peer(), b = Peer())
            {
                Send(a, port, "X\r\nY\r\nfirst");
                Thread.Sleep(200);
                Send(a, port, "A\r\nB\r\nhello");
                Thread.Sleep(200);
                Send(b, port, "B\r\nA\r\nworld");
                Assert.NotNull(Receive(b));
            }
            m.Stop();
        }

        [Fact]
        public void ShortRequestIsIgnoredAndListeningGoesOn()
        {
            int port = FreeUdpPort();
            var m = new Mediator();
            int connected = 0;
            m.MediatorConnected += (s, e) => Interlocked.Increment(ref connected);
            m.Start(port);
            using (UdpClient a = Peer(), b = Peer())
            {
                // A request of only two lines has no data part and must not raise
                // MediatorConnected.
                Send(a, port, "A\r\nB");
                Thread.Sleep(200);
                Assert.Equal(0, connected);
                Send(a, port, "A\r\nB\r\nhello");
                Thread.Sleep(200);
                Send(b, port, "B\r\nA\r\nworld");
                Assert.NotNull(Receive(b));
            }
            m.Stop();
        }
    }
}
