// Stand-in for the manager server the agent reports to: listens on this machine, plain or with TLS
// from a certificate file, reads each request as the agent writes it (a 16-byte header whose bytes
// 4-7 hold the body's length, then the XML body), prints it, and answers a request of type 154 with
// the single 0 byte of a plain manager. A connection that does not start with a header (a TLS
// handshake sent to a plain manager) is closed for sending, and the rest of it read and dropped.
//   mcs stubs/manager/ManagerServer.cs -out:ManagerServer.exe && mono ManagerServer.exe PORT [CERT.pfx PASSWORD]
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

class ManagerServer
{
    static void Main(string[] args)
    {
        X509Certificate2 certificate = args.Length > 2 ? new X509Certificate2(args[1], args[2]) : null;
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("Manager listening on 127.0.0.1:" + args[0] + (certificate == null ? "" : " with TLS (" + certificate.Subject + ")"));
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client, certificate)).Start();
        }
    }

    static void Serve(TcpClient client, X509Certificate2 certificate)
    {
        try
        {
            Stream stream = client.GetStream();
            if (certificate != null)
            {
                SslStream ssl = new SslStream(stream, false, (sender, cert, chain, errors) => true);
                ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                stream = ssl;
            }
            byte[] header = new byte[16];
            while (Fill(stream, header))
            {
                if (header[0] != 0x50)
                {
                    client.Client.Shutdown(SocketShutdown.Send);
                    while (stream.Read(header, 0, header.Length) > 0)
                    {
                    }
                    break;
                }
                byte[] body = new byte[(header[4] << 24) | (header[5] << 16) | (header[6] << 8) | header[7]];
                if (!Fill(stream, body))
                {
                    break;
                }
                string request = Encoding.UTF8.GetString(body);
                Console.WriteLine("received: " + request);
                if (request.Contains("type=\"154\""))
                {
                    stream.Write(new byte[] { 0 }, 0, 1);
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("connection ended: " + e.Message);
        }
        client.Close();
    }

    static bool Fill(Stream stream, byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
        {
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
            {
                return false;
            }
        }
        return true;
    }
}
