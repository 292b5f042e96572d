using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ElbeTix.Tests
{
    /// <summary>
    /// Self-signed certificates made with openssl, put into Mono's LocalMachine store and trust
    /// list for the length of a test.
    /// </summary>
    public sealed class Certificates : IDisposable
    {
        /// <summary>
        /// The password the agent opens data\docave.pfx with.
        /// </summary>
        public const string Password = "CERTIFICATE_PASSWORD_PLACEHOLDER";
        private static readonly string TrustFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/.mono/new-certs/Trust/";
        private readonly List<X509Certificate2> stored = new List<X509Certificate2>();
        private readonly List<string> trusted = new List<string>();

        /// <summary>
        /// Makes a certificate for subject, with an optional extension; returns its .pfx file.
        /// </summary>
        public string Make(string name, string subject, string extension = null)
        {
            string file = Agent.Root + "/" + name;
            RSAParameters key;
            do
            {
                Agent.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 30 -subj " + subject + (extension == null ? "" : " -addext " + extension)
                    + " -keyout " + file + ".key -out " + file + ".pem", null);
                Agent.Run("openssl", "pkcs12 -export -legacy -in " + file + ".pem -inkey " + file + ".key -out " + file + ".pfx -passout pass:" + Password, null);
                key = ((RSA)new X509Certificate2(file + ".pfx", Password, X509KeyStorageFlags.Exportable).PrivateKey).ExportParameters(true);
            }
            // Mono at times loses a private key one of whose numbers is shorter than its full
            // length (about one OpenSSL 3 key in twenty), in the machine store and in an exported .pfx.
            while (new[] { key.D, key.DP, key.DQ, key.InverseQ }.Any(part => part[0] == 0));
            Agent.Run("openssl", "x509 -in " + file + ".pem -outform der -out " + file + ".cer", null);
            return file + ".pfx";
        }

        /// <summary>
        /// Puts the certificate with its private key into the LocalMachine My store.
        /// </summary>
        public void Store(string pfx)
        {
            Agent.Run("certmgr", "-add -c -m -p " + Password + " My " + pfx, null);
            stored.Add(new X509Certificate2(pfx, Password));
        }

        /// <summary>
        /// Makes the self-signed certificate a trusted root, so that Verify accepts it.
        /// </summary>
        public void Trust(string pfx)
        {
            string pem = Path.ChangeExtension(pfx, ".pem");
            string file = TrustFolder + Agent.Run("openssl", "x509 -hash -noout -in " + pem, null).Trim() + ".0";
            Directory.CreateDirectory(TrustFolder);
            File.Copy(pem, file, true);
            trusted.Add(file);
        }

        public void Dispose()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            stored.ForEach(store.Remove);
            store.Close();
            trusted.ForEach(File.Delete);
        }
    }
}
