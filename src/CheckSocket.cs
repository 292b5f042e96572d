/*
 * Probes a server port to find which connection mode it expects: plain TCP, TLS with a certificate
 * file and password, or TLS with a certificate taken from the machine store. Each check first
 * calls ConnectServer, which records connection success in the static socketMode, and the check
 * continues only when that value is DefaultSocket. It then sends a 16-byte header and a small XML
 * request chosen by MessageCheckType, and maps the reply, the handshake failure or the I/O failure
 * to an SSLSocketMode. ValidateServerCertificate also writes socketMode during a handshake, so all
 * these methods share one value between calls.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ElbeTix
{
    public class CheckSocket
    {
        /// <summary>
        /// Starts as NoneSocket; every ConnectServer call resets it.
        /// </summary>
        private static SSLSocketMode socketMode = SSLSocketMode.NoneSocket;
        #region default message
        /// <summary>
        /// The header arrays are 16 bytes long and differ only in byte 7. Each one is sent
        /// unchanged, directly before its matching message.
        /// </summary>
        private static Byte[] header = {
                                0x50,0,0,0,0,0,0,0x15,0,0,0,0,0,0,0,0
                            };
        private static Byte[] message = Encoding.UTF8.GetBytes("<Request type=\"154\"/>");

        private static Byte[] mediaHeader = {
                                0x50,0,0,0,0,0,0,0x1A,0,0,0,0,0,0,0,0
                            };
        private static Byte[] mediaMessage = Encoding.UTF8.GetBytes("<MediaRequest type=\"154\"/>");

        private static Byte[] aliveHeader = {
                                0x50,0,0,0,0,0,0,0x38,0,0,0,0,0,0,0,0
                            };
        private static Byte[] aliveMessage = Encoding.UTF8.GetBytes("<Request type=\"1\"><IsAlive agent=\"h.example\"/></Request>");


        #endregion

        public static SSLSocketMode CheckDefaultSocket(String host, int port)
        {
            return CheckDefaultSocket(host, port, MessageCheckType.Default);
        }

        public static SSLSocketMode CheckDefaultSocket(String host, int port, MessageCheckType type)
        {
            // AgentUninstall.hasIsIPv6 chooses whether the probe connects over IPv6 or IPv4.
            Socket socket = ConnectServer(host, port, AgentUninstall.hasIsIPv6);

            // If the connect failed, socketMode is still NoneSocket and is returned without
            // sending anything. A MessageCheckType other than Default or Media sends nothing
            // before the receive.
            if (socketMode == SSLSocketMode.DefaultSocket)
            {
                if (type == MessageCheckType.Default)
                {
                    socket.Send(header);
                    socket.Send(message);
                }
                else if (type == MessageCheckType.Media)
                {
                    socket.Send(mediaHeader);
                    socket.Send(mediaMessage);
                }

                try
                {
                    Byte[] resultMessage = new Byte[1024];
                    // A single Receive reads up to 1024 bytes. Only a reply of exactly one zero
                    // byte counts as a plain-socket server. Any other length, including 0 when the
                    // peer closes, and any exception give UnknownSocket.
                    Int32 length = socket.Receive(resultMessage);
                    if (length == 1 && resultMessage[0] == 0)
                    {
                        socketMode = SSLSocketMode.DefaultSocket;
                    }
                    else
                    {
                        socketMode = SSLSocketMode.UnknownSocket;
                    }
                }
                catch(Exception)
                {
                    socketMode = SSLSocketMode.UnknownSocket;
                }
                socket.Close();
                
            }
            
            return socketMode;
            
        }

        public static SSLSocketMode CheckDocAveSSL(String host, int port, String certPath, String certPassword)
        {
            return CheckDocAveSSL(host, port, certPath, certPassword, MessageCheckType.Default);
        }

        public static SSLSocketMode CheckDocAveSSL(String host, int port, String certPath, String certPassword, MessageCheckType type)
        {
            Socket socket = ConnectServer(host, port, AgentUninstall.hasIsIPv6);
            
            if (socketMode == SSLSocketMode.DefaultSocket)
            {
                SslStream sslStream = null;

                

                // If the certificate file cannot be loaded, that exception is not caught here and
                // reaches the caller.
                X509Certificate2 cert = new X509Certificate2(certPath, certPassword);
                // Passing false for leaveInnerStreamOpen means closing sslStream also closes the
                // NetworkStream; the socket is closed separately afterwards.
                sslStream = new SslStream(new NetworkStream(socket), false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                try
                {
                    // Presents the file certificate with a fixed target host name, allows TLS 1.2
                    // only, and skips the revocation check.
                    sslStream.AuthenticateAsClient("DocAve",
                        new X509CertificateCollection(new X509Certificate[] { cert }),
                        SslProtocols.Tls12, false);

                    if (type == MessageCheckType.Default)
                    {
                        sslStream.Write(header);
                        sslStream.Write(message);
                    }
                    else if (type == MessageCheckType.Media)
                    {
                        sslStream.Write(mediaHeader);
                        sslStream.Write(mediaMessage);
                    }
                    // A successful handshake and write override whatever value the validation
                    // callback stored.
                    socketMode = SSLSocketMode.DocAveSSL;
                }
                catch (AuthenticationException)
                {
                    // Here an authentication failure maps to UserSSL and an I/O failure maps to
                    // DefaultSocket. Any other exception type escapes, leaving the stream and
                    // socket open.
                    socketMode = SSLSocketMode.UserSSL;
                }
                catch (IOException)
                {
                    socketMode = SSLSocketMode.DefaultSocket;
                }

                sslStream.Close();

                socket.Close();
            }
            return socketMode;
        }

        public static SSLSocketMode CheckUserSSL(String host, int port, String certPath)
        {
            return CheckUserSSL(host, port, certPath, MessageCheckType.Default);
        }

        public static SSLSocketMode CheckUserSSL(String host, int port, String certPath, MessageCheckType type)
        {

            Socket socket = ConnectServer(host, port, AgentUninstall.hasIsIPv6);

            if (socketMode == SSLSocketMode.DefaultSocket)
            {

                // The file certificate supplies only its serial number. The certificate actually
                // presented is the one in the LocalMachine personal store with that serial.
                // Because validOnly is false, expired matches are included too, and when there is
                // no match no client certificate is sent.
                X509Certificate2 cert = new X509Certificate2(certPath);
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);

                String serialNumber = cert.GetSerialNumberString();
                X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);


                SslStream sslStream = new SslStream(new NetworkStream(socket), false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate));
                try
                {
                    sslStream.AuthenticateAsClient("DocAve", certCollection,
                        SslProtocols.Tls12, false);

                    if (type == MessageCheckType.Default)
                    {
                        sslStream.Write(header);
                        sslStream.Write(message);
                    }
                    else if (type == MessageCheckType.Media)
                    {
                        sslStream.Write(mediaHeader);
                        sslStream.Write(mediaMessage);
                    }
                    // In this check, success means UserSSL and an authentication failure means
                    // UnknownSocket, which is the opposite reading from CheckDocAveSSL.
                    socketMode = SSLSocketMode.UserSSL;
                }
                catch (AuthenticationException)
                {
                    socketMode = SSLSocketMode.UnknownSocket;
                }
                catch (IOException)
                {
                    socketMode = SSLSocketMode.DefaultSocket;
                }
                sslStream.Close();

                socket.Close();
            }
            return socketMode;
        }

        /// <summary>
        /// Create the tcp connection
        /// </summary>
        public static Socket ConnectServer(String host, int port, Boolean useIpv6)
        {
            // Returns null whenever anything in the try block fails, and in that case socketMode
            // ends as NoneSocket.
            Socket s = null;
            try
            {
                // The first address of the requested family is used. If none exists, ip stays
                // null, the IPEndPoint constructor throws, and the catch records NoneSocket.
                IPHostEntry hostEntry = Dns.GetHostByName(host);
                IPAddress ip = null;
                foreach (IPAddress IpNum in hostEntry.AddressList)
                {
                    //Ipv6 address
                    if (useIpv6)
                    {
                        if (IpNum.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            ip = IpNum;
                            break;
                        }
                    }
                    else //ipv4 address
                    {
                        if (IpNum.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ip = IpNum;
                            break;
                        }
                    }

                }

                IPEndPoint endPoint = new IPEndPoint(ip, port);


                if (useIpv6)
                {
                    s = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                }
                else
                {
                    s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                // The mode is set to NoneSocket before Connect, so a throwing connect leaves it
                // there; it becomes DefaultSocket only after a successful connect.
                socketMode = SSLSocketMode.NoneSocket;
                s.Connect(endPoint);
                socketMode = SSLSocketMode.DefaultSocket;
            }
            catch (Exception)
            {
                //binding port ip, other service
                socketMode = SSLSocketMode.NoneSocket;
            }
            return s;
        }


        public static Boolean ValidateServerCertificate(
               object sender,
               X509Certificate certificate,
               X509Chain chain,
               SslPolicyErrors sslPolicyErrors)
        {

            // Stores one mode when the certificate's issuer equals its subject and the subject is
            // exactly the fixed name, and UserSSL for any other certificate.
            if (certificate.Issuer.CompareTo(certificate.Subject) == 0
                && certificate.Subject.CompareTo("CN=DocAve") == 0)
            {
                socketMode = SSLSocketMode.DocAveSSL;
            }
            else
            {
                socketMode = SSLSocketMode.UserSSL;
            }
            return true;
        }
    }
}
