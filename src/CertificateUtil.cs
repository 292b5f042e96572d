/*
 * Finds certificates in the local machine's personal store that match this computer, and lets the
 * user pick one. It can also write a certificate to a file. GetLocalCertificates opens the store.
 * ParseCertificateFromLocal filters it by subject and chain verification, and then either by
 * private-key access for a server or by an enhanced key usage test for a client.
 * GetLocalMachineCertificate shows the filtered set in the platform's certificate selection
 * dialog, or shows a message box listing the conditions when nothing matched. ExportCertificate
 * returns 1 or -1 instead of throwing.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.IO;

namespace ElbeTix
{
    public class CertificateUtil
    {
        ///  <summary>
        /// 获取本地证书
        ///  </summary>
        public static X509Certificate2Collection GetLocalCertificates()
        {
            //建立证书存储区对象
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            //打开证书存储区
            store.Open(OpenFlags.OpenExistingOnly);
            //取得当前存储区证书集合
            X509Certificate2Collection collection = store.Certificates;
            // OpenExistingOnly makes opening fail if the store does not exist, rather than
            // creating it. The store is left open, and its collection is returned as is.
            return collection;
        }

        /// <summary>
        /// 读取本地证书
        /// </summary>
        /// <param name="isServer"></param>
        /// <returns></returns>
        public static X509Certificate2Collection ParseCertificateFromLocal(bool isServer)
        {
            //machien name
            String machineName = System.Environment.MachineName.ToLower();
            //get local certificates
            X509Certificate2Collection certs = GetLocalCertificates();
            // The result starts empty and is returned even when nothing matches, so callers get a
            // Count of 0 rather than null.
            X509Certificate2Collection collection = new X509Certificate2Collection();

            // The subject test is a case-insensitive substring search for the lower-cased machine
            // name. For example, machine SRV1 matches a subject of CN=srv1.example.local. Verify
            // must also succeed for the certificate to be kept.
            foreach (X509Certificate2 cert in certs)
            {
                //local machine
                if (cert.Subject.IndexOf(machineName, StringComparison.CurrentCultureIgnoreCase) != -1
                    && cert.Verify())
                {
                    //server
                    if (isServer)
                    {
                        //private key
                        try
                        {
                            // Exporting the private key with its private parameters serves as a
                            // probe: if the key is missing or cannot be exported, an exception is
                            // thrown and the certificate is skipped without notice.
                            cert.PrivateKey.ToXmlString(true);
                            collection.Add(cert);
                        }
                        catch (Exception) { }                    
                    }
                    else //client
                    {
                        //extend
                        if (cert.Extensions["2.5.29.37"] != null)
                        {
                            Byte[] byteArray = cert.Extensions["2.5.29.37"].RawData;

                            String oidStr = "";
                            foreach (Byte b in byteArray)
                            {
                                oidStr += b.ToString();

                            }

                            if (oidStr.Contains("155731"))//1.3.6.1.5 5 7 3 1
                            {
                                collection.Add(cert);
                            }
                        }
                    }
                }
            }
            return collection;
        }


        public static X509Certificate2 GetLocalMachineCertificate(bool isServer,IntPtr parent)
        {
            //find certificates
            X509Certificate2Collection certificateCollection = ParseCertificateFromLocal(isServer);

            X509Certificate2 selectedCert = null;

            // ParseCertificateFromLocal never returns null, so in practice only an empty set
            // reaches this branch.
            if (certificateCollection == null || certificateCollection.Count <= 0)
            {

                String feature = String.Empty;
                String reason = "Could not find a matched certificate.";
                if (isServer)
                {
                    feature = "The certificate must satisfy the following conditions:\n\r" +
                        "1. The subject name in the certificate  must be a local computer name.\n\r" +
                        "2. The certificate must be in the local computer certificate store.\n\r" +
                        "3. The private key can be exported.";
                }
                else
                {
                    feature = "The certificate must satisfy the following conditions:\n\r" +
                        "1. The subject name in a certificate must be a local computer name.\n\r" +
                        "2. The certificate must be in the local computer certificate store.\n\r" +
                        "3. The certificate model should be web server.";
                }
                // The message box is shown without an owner, while the selection dialog below is
                // tied to parent.
                MessageBox.Show(feature, reason, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                
                selectedCert = null;

            }
            else
            {
                // SingleSelection lets the user pick at most one certificate; cancelling the
                // dialog returns an empty collection.
                X509Certificate2Collection selectedCollection = X509Certificate2UI.SelectFromCollection(
                    certificateCollection,
                    "Certificate Selection",
                    "Please select a local machine certificate.",
                    X509SelectionFlag.SingleSelection,
                    parent
                    );

                if (selectedCollection.Count == 0)
                {
                    selectedCert = null;
                    
                }
                else
                {
                    selectedCert = selectedCollection[0];
                    
                }
                
            }

            return selectedCert;
        }

        public static int ExportCertificate(X509Certificate2 cert, string storePath, string password)
        {
            int result = 0;
            try
            {
                if (cert == null)
                {
                    result = -1;
                }
                else
                {
                    Byte[] certDataArray = null;
                    // The extension test is case-sensitive, so ".PFX" falls through to the plain
                    // certificate export. The password is used only for PFX.
                    if (storePath.EndsWith(".pfx"))
                    {
                        certDataArray = cert.Export(X509ContentType.Pfx, password);
                    }
                    else
                    {
                        certDataArray = cert.Export(X509ContentType.Cert);
                    }
                    // FileMode.Create overwrites any existing file at storePath.
                    FileStream fileStream = new FileStream(storePath, FileMode.Create, FileAccess.Write);
                    fileStream.Write(certDataArray, 0, certDataArray.Length);
                    fileStream.Close();
                    result = 1;
                }
            }
            catch (Exception)
            {
                // Any failure, including a null storePath or an export that is not permitted, is
                // reported as -1.
                result = -1;
            }
            return result;
        }
    }
}
