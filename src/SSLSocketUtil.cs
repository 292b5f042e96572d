/*
 * Tests whether a server accepts TLS with a client certificate loaded from a file, and reports the
 * answer as an SSLSocketMode kept in a static field. ConnectServer opens a TCP socket to the
 * host's first IPv4 address. GetServerSSLOptions then tries a TLS 1.2 handshake on that socket.
 * The validation callback, the exception handlers or a failed connect decide which mode is
 * returned.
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
    public class SSLSocketUtil
    {
        /// <summary>
        /// Starts as DefaultSocket and keeps the previous call's value until a path here overwrites
        /// it.
        /// </summary>
        private static SSLSocketMode socketMode = SSLSocketMode.DefaultSocket;

        
        /// <summary> 
        /// 得到SSL的类型
        /// </summary>        
        public static SSLSocketMode GetServerSSLOptions(String host, int port, String localCertPath ,String localCertPassword)
        {

            Socket socket = ConnectServer(host, port);
            Byte[] header = {
                                0x50,0,0,0,0,0,0,0x15,0,0,0,0,0,0,0,0
                            };
            Byte[] message = Encoding.UTF8.GetBytes("<Request type=\"154\"/>");
            SslStream sslStream = null;
            

            // A socket whose connect failed reports Connected as false, so the probe stops at
            // NoneSocket without a handshake.
            if(!socket.Connected)
            {
                socketMode = SSLSocketMode.NoneSocket;
            }
            else
            {
                try
                {
                    X509Certificate2 cert = new X509Certificate2(localCertPath, localCertPassword);
                    sslStream = new SslStream(new NetworkStream(socket), false,
                        ValidateServerCertificate);
                    // On success, the mode returned is the one ValidateServerCertificate stored
                    // during this handshake.
                    sslStream.AuthenticateAsClient("DocAve", new X509CertificateCollection(new X509Certificate[] { cert }),
                        SslProtocols.Tls12, false);

                    sslStream.Write(header);
                    sslStream.Write(message);
                }
                catch (AuthenticationException)
                {
                    socketMode = SSLSocketMode.UserSSL;
                }
                catch (IOException)
                {
                    // After an I/O failure, the code assumes a plain server and sends the request
                    // directly on the raw socket.
                    socketMode = SSLSocketMode.DefaultSocket;
                    socket.Send(header);
                    socket.Send(message);
                }
            }
            // Both objects are closed here whatever the outcome of the handshake; sslStream is
            // null when the socket never connected.
            if (sslStream != null)
            {
                sslStream.Close();
            }

            if (socket != null)
            {
                socket.Close();
            }

            return socketMode;
        }

        public static Socket ConnectServer(String host, int port)
        {
            Socket s = null;
            // Resolution happens outside any try block, so DNS failures reach the caller. If no
            // IPv4 address exists, the IPEndPoint constructor throws and that also reaches the
            // caller.
            IPHostEntry hostEntry = Dns.GetHostByName(host);
            IPAddress ip = null;
            foreach (IPAddress IpNum in hostEntry.AddressList)
            {
                if (IpNum.AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = IpNum;
                    break;
                }
            }

            IPEndPoint endPoint = new IPEndPoint(ip, port);


            s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                s.Connect(endPoint);
            }
            catch (SocketException)
            {
                // Only a SocketException is caught. The unconnected socket is still returned, so
                // GetServerSSLOptions can test its Connected property.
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

            // Applies the same subject and issuer test as CheckSocket, but writes this class's own
            // socketMode.
            if (certificate.Issuer.CompareTo(certificate.Subject) == 0 
                && certificate.Subject.CompareTo("CN=DocAve") == 0 )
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
