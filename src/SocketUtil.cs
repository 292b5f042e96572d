/*
 * Opens client connections to a server in three forms: a plain TCP socket, TLS with a client
 * certificate from a file and password, and TLS with a client certificate found in the local
 * machine store by serial number. Each one starts from ConnectServer, which connects to the host's
 * first IPv4 address. The TLS variants wrap the socket in an SslStream, authenticate with TLS 1.2
 * and return the stream; the caller then owns the stream and the socket under it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ElbeTix
{
    public class SocketUtil
    {

        public static Socket GetDefaultSocket(String host, int port)
        {

            Socket socket = ConnectServer(host, port);

            // This may be null, or a socket that never connected, depending on where ConnectServer
            // failed.
            return socket;
        }
        /// <summary>
        /// Create the DocAveSSL connection
        /// </summary>
        public static SslStream GetDocAveSSL(String host, int port, String certPath, String certPassword) 
        {
            Socket socket = ConnectServer(host, port);
          
            // The callback below captures this certificate so it can compare hashes.
            X509Certificate2 cert =new X509Certificate2(certPath, certPassword);
            // The manager may present the DocAve certificate the agent holds, which no authority signs.
            SslStream sslStream = new SslStream(new NetworkStream(socket), false,
                delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    // Accepts a certificate that passes the standard check, or any certificate
                    // whose SHA-1 hex hash matches the client's own. When this returns false,
                    // AuthenticateAsClient throws to the caller.
                    return ValidateServerCertificate(sender, certificate, chain, sslPolicyErrors)
                        || (certificate != null && certificate.GetCertHashString() == cert.GetCertHashString());
                }, null);
            // Uses a fixed target host name with TLS 1.2 and no revocation check.
            sslStream.AuthenticateAsClient("DocAve", 
                new X509CertificateCollection(new X509Certificate[]{cert}),
                SslProtocols.Tls12, false);
            
            return sslStream;
        }

        /// <summary>
        /// Create the UserSSL connection
        /// </summary>
        public static SslStream GetUserSSL(String host, int port, String certPath) 
        {            
            Socket socket = ConnectServer(host, port);
            
            // The file certificate is read only for its serial number. The store copy with that
            // serial, expired or not, is the certificate actually presented.
            X509Certificate2 cert = new X509Certificate2(certPath);
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            String serialNumber = cert.GetSerialNumberString();
            X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);


            SslStream sslStream = new SslStream(new NetworkStream(socket), false,
                new RemoteCertificateValidationCallback(ValidateServerCertificate));
            // Unlike GetDocAveSSL, the real host name is the target here, so a name mismatch is a
            // policy error, and the strict callback then rejects it.
            sslStream.AuthenticateAsClient(host, certCollection, SslProtocols.Tls12, false);

            return sslStream;
        }

        /// <summary>
        /// Create the tcp connection
        /// </summary>
        public static Socket ConnectServer(String host, int port)
        {
            Socket s = null;
            try
            {
                // Exceptions are swallowed. s stays null when resolution or endpoint creation
                // fails, but a failed Connect returns the created, unconnected socket.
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
                s.Connect(endPoint);
            }
            catch (Exception)
            {
                //binding port ip, other service
            }
            return s;
        }


        public static Boolean ValidateServerCertificate(
               object sender,
               X509Certificate certificate,
               X509Chain chain,
               SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server only when the platform reports no policy error at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
