/*
 * Tests how the agent talks to its manager, using a fake Manager on the loopback address. The
 * Manager can accept plain TCP or TLS. It reads 16-byte headers whose bytes 6 and 7 give the body
 * length, and records each body in Received. Remote uninstall and the wizard must send the
 * agent-info notice, and the wizard must go on when nothing listens. The socket checks must sort a
 * port into plain, TLS with the agent's certificate, TLS with a user certificate, unknown or
 * closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace ElbeTix.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// WaitFor compares whole bodies, so the notice must match byte for byte.
        /// </summary>
        private const string Notice = "<Request type=\"68\" ><AgentInfo host=\"agent1\" hostFullName=\"agent1.example\" agentName=\"agent1\" agentAddress=\"agent1.example\" version=\"1.0.0.0\" port=\"10103\" type=\"0\" IsRemoveData=\"1\" /></Request>";

        /// <summary>
        /// A manager on this machine, plain or with TLS, that records the TLS version and each
        /// request body and answers type 154 with the 0 byte; a TLS handshake sent to the plain one
        /// ends its sending side.
        /// </summary>
        private sealed class Manager : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; Port reads it back after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly X509Certificate2 certificate;
            /// <summary>
            /// Serving threads and the test read and write this list at once, so every access takes
            /// its lock.
            /// </summary>
            public readonly List<string> Received = new List<string>();

            public Manager(string pfx = null)
            {
                certificate = pfx == null ? null : new X509Certificate2(pfx, Certificates.Password);
                listener.Start();
                // Dispose stops the listener, which makes AcceptTcpClient throw SocketException
                // and ends this loop.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            // Each connection gets its own background thread, so a connection held
                            // open does not block new ones.
                            new Thread(() => Serve(client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            private void Serve(TcpClient client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        // The callback accepts any client certificate; the agent is not asked for
                        // one anyway.
                        SslStream ssl = new SslStream(stream, false, delegate { return true; });
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                        stream = ssl;
                        // Adds the negotiated protocol name, for example "Tls12", before any
                        // request body.
                        lock (Received) Received.Add(ssl.SslProtocol.ToString());
                    }
                    byte[] header = new byte[16];
                    // A read of fewer than 16 bytes, including end of stream, ends the connection.
                    while (stream.Read(header, 0, 16) == 16)
                    {
                        // A header not starting with 0x50, such as a TLS handshake sent to the
                        // plain manager, shuts the sending side and drains input until the client
                        // closes.
                        if (header[0] != 0x50)
                        {
                            client.Client.Shutdown(SocketShutdown.Send);
                            while (stream.Read(header, 0, 16) > 0) { }
                            break;
                        }
                        // The body length is big-endian in bytes 6 and 7: 0x01 and 0x2C give 300
                        // bytes, and at most 65535 are possible.
                        byte[] body = new byte[header[6] << 8 | header[7]];
                        // Reads until the body is full, since the stream may deliver it in pieces.
                        for (int read = 0; read < body.Length; read += stream.Read(body, read, body.Length - read)) { }
                        string request = Encoding.UTF8.GetString(body);
                        lock (Received) Received.Add(request);
                        // Type 154 requests are probes; the single 0 byte is their answer.
                        if (request.Contains("type=\"154\"")) stream.Write(new byte[] { 0 }, 0, 1);
                    }
                }
                catch (Exception)
                {
                }
                client.Close();
            }

            public void WaitFor(string request)
            {
                Agent.WaitFor(() => { lock (Received) return Received.Contains(request); }, request);
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        [Fact]
        public void RemoteUninstallNotifiesTheManagerInEachSocketMode()
        {
            using (Certificates certificates = new Certificates())
            {
                // The user certificate's subject is the address the agent connects to, and it is
                // stored and trusted so that user TLS can verify it.
                string docave = certificates.Make("docave", "/CN=DocAve");
                string user = certificates.Make("user", "/CN=127.0.0.1");
                certificates.Store(user);
                certificates.Trust(user);
                // The last manager presents a DocAve certificate that is not the agent's.
                string[] servers = { null, docave, user, certificates.Make("stranger", "/CN=DocAve") };
                // Pairs with servers by index: mode 0 with the plain manager, 1 with the agent's
                // own certificate, 2 with the user certificate, and 1 again with the stranger.
                int[] modes = { 0, 1, 2, 1 };
                for (int i = 0; i < 4; i++)
                {
                    using (Manager manager = new Manager(servers[i]))
                    {
                        // The callback puts the agent's .pfx and the user .cer into the install's
                        // data folder before the uninstall runs.
                        XmlElement result = StartTests.Remote("<Config unregisterAgent=\"true\"/>", "Microsoft Windows Server 2003", modes[i], manager.Port, "", () =>
                        {
                            File.Copy(docave, Agent.InstallPath + "data/docave.pfx");
                            File.Copy(Path.ChangeExtension(user, ".cer"), Agent.InstallPath + "data/server.cer");
                        });
                        // The uninstall reports no error in every case, including the stranger,
                        // which gets no notice.
                        Assert.Equal("false", result.GetAttribute("error"));
                        if (i < 3)
                        {
                            manager.WaitFor(Notice);
                            // Only the TLS managers record a protocol, and it must be TLS 1.2.
                            Assert.Equal(i > 0, manager.Received.Contains("Tls12"));
                        }
                        else
                        {
                            // Nothing at all is recorded: the handshake with the stranger's
                            // certificate never completes.
                            Assert.Empty(manager.Received);
                        }
                    }
                }
            }
        }

        [Fact]
        public void WizardNotifiesTheManagerAndGoesOnWithoutOne()
        {
            using (Manager manager = new Manager())
            {
                // Port 1 has no listener, so the second pass must retry and then finish anyway.
                foreach (int port in new[] { manager.Port, 1 })
                {
                    Agent.Install("12.0", 0, 0, port);
                    using (Wizard wizard = new Wizard())
                    {
                        wizard.Check("UnregisterAgent", true);
                        // Answers the Yes/No dialog that checking the box opens; the box reads as
                        // checked only after that.
                        Wizard.Answer<YNForm>("buttonYes");
                        Agent.WaitFor(() => wizard.Control<System.Windows.Forms.CheckBox>("UnregisterAgent").Checked, "the box");
                        wizard.Click("buttonNext");
                        wizard.WaitForFinish();
                    }
                }
                // The notice comes from the first pass; the log line from the second pass's
                // exhausted retries.
                manager.WaitFor(Notice);
                Assert.Contains("tries left: 0.", Agent.Logged());
            }
        }

        [Fact]
        public void ConnectionChecksTellHowTheManagerSpeaks()
        {
            using (Certificates certificates = new Certificates())
            using (Manager plain = new Manager())
            {
                string docave = certificates.Make("docave", "/CN=DocAve");
                string user = certificates.Make("user", "/CN=manager.example");
                certificates.Store(user);
                string cer = Path.ChangeExtension(user, ".cer");
                Assert.Equal(SSLSocketMode.DefaultSocket, CheckSocket.CheckDefaultSocket("127.0.0.1", plain.Port));
                // The Media check type sends a MediaRequest probe, which the next line waits for.
                Assert.Equal(SSLSocketMode.DefaultSocket, CheckSocket.CheckDefaultSocket("127.0.0.1", plain.Port, MessageCheckType.Media));
                plain.WaitFor("<MediaRequest type=\"154\"/>");
                // A TLS probe against the plain manager falls back to DefaultSocket.
                Assert.Equal(SSLSocketMode.DefaultSocket, CheckSocket.CheckDocAveSSL("127.0.0.1", plain.Port, docave, Certificates.Password));
                Assert.Equal(SSLSocketMode.DefaultSocket, SSLSocketUtil.GetServerSSLOptions("127.0.0.1", plain.Port, docave, Certificates.Password));
                using (Manager tls = new Manager(docave))
                {
                    Assert.Equal(SSLSocketMode.DocAveSSL, CheckSocket.CheckDocAveSSL("127.0.0.1", tls.Port, docave, Certificates.Password, MessageCheckType.Media));
                    tls.WaitFor("<MediaRequest type=\"154\"/>");
                    Assert.Equal(SSLSocketMode.DocAveSSL, SSLSocketUtil.GetServerSSLOptions("127.0.0.1", tls.Port, docave, Certificates.Password));
                    // A plain probe reaching a TLS manager gives UnknownSocket, not DefaultSocket.
                    Assert.Equal(SSLSocketMode.UnknownSocket, CheckSocket.CheckDefaultSocket("127.0.0.1", tls.Port));
                }
                using (Manager tls = new Manager(user))
                {
                    Assert.Equal(SSLSocketMode.UserSSL, CheckSocket.CheckUserSSL("127.0.0.1", tls.Port, cer));
                    tls.WaitFor("<Request type=\"154\"/>");
                    // The user TLS manager is detected even though only the agent's .pfx is passed
                    // in.
                    Assert.Equal(SSLSocketMode.UserSSL, SSLSocketUtil.GetServerSSLOptions("127.0.0.1", tls.Port, docave, Certificates.Password));
                }
                // The port is read before Dispose; once the listener stops, nothing listens there
                // and both checks give NoneSocket.
                int closed = plain.Port;
                plain.Dispose();
                Assert.Equal(SSLSocketMode.NoneSocket, CheckSocket.CheckDefaultSocket("127.0.0.1", closed));
                Assert.Equal(SSLSocketMode.NoneSocket, SSLSocketUtil.GetServerSSLOptions("127.0.0.1", closed, docave, Certificates.Password));
            }
        }
    }
}
