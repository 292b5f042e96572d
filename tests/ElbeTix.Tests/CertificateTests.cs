/*
 * Tests local-machine certificate helpers: listing the certificates that verify, choosing one in a
 * window, and exporting one as .pfx or .cer. Each test builds its certificates with the
 * Certificates fixture. The fixture makes them with openssl, adds them to the LocalMachine My
 * store and the trust folder, and removes them again on Dispose. The chooser test drives a
 * blocking window from a second thread and answers it through Choose.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ElbeTix.Tests
{
    public class CertificateTests
    {
        // Each trusted subject is new to the process, since Mono's TLS library keeps the trusted
        // certificates it has looked up by subject.
        private static readonly string Machine = "/CN=" + Environment.MachineName.ToLower();

        [Fact]
        public void LocalCertificatesAreThoseOfThisMachineThatVerify()
        {
            using (Certificates certificates = new Certificates())
            {
                // Subject of this machine and the serverAuth usage: this is the only certificate
                // expected in both lists.
                string web = certificates.Make("web", Machine + "/O=web", "extendedKeyUsage=serverAuth");
                // No extension at all, yet the isServer=true list still returns it.
                string plain = certificates.Make("plain", Machine + "/O=plain");
                // Trusted and marked for servers, but its subject is not this machine, so neither
                // list may return it.
                string other = certificates.Make("other", "/CN=other.example", "extendedKeyUsage=serverAuth");
                // Stored but never passed to Trust, so it fails verification and must be left out
                // even though its subject and usage match.
                string untrusted = certificates.Make("untrusted", Machine + "/O=untrusted", "extendedKeyUsage=serverAuth");
                foreach (string pfx in new[] { web, plain, other, untrusted })
                {
                    certificates.Store(pfx);
                }
                foreach (string pfx in new[] { web, plain, other })
                {
                    certificates.Trust(pfx);
                }
                // Thumbprints are sorted so the assertions do not depend on the order in which the
                // store enumerates certificates.
                Func<bool, string[]> found = isServer => CertificateUtil.ParseCertificateFromLocal(isServer).Cast<X509Certificate2>().Select(c => c.Thumbprint).OrderBy(t => t).ToArray();
                Assert.Equal(new[] { web, plain }.Select(Thumbprint).OrderBy(t => t), found(true));
                // With isServer false, only the serverAuth certificate is returned.
                Assert.Equal(new[] { Thumbprint(web) }, found(false));
            }
        }

        [Fact]
        public void GetLocalMachineCertificateLetsTheUserChoose()
        {
            using (Certificates certificates = new Certificates())
            {
                string web = certificates.Make("chosen", Machine + "/O=chosen", "extendedKeyUsage=serverAuth");
                // With nothing stored, the window has exactly one button (Single throws
                // otherwise), and clicking it yields null.
                Assert.Null(Choose(form => form.Controls.OfType<Button>().Single().PerformClick()));
                certificates.Store(web);
                certificates.Trust(web);
                // Cancel still yields null, even with a matching certificate listed.
                Assert.Null(Choose(form => ((Button)form.Controls["buttonCancel"]).PerformClick()));
                X509Certificate2 chosen = Choose(form =>
                {
                    ((ListBox)form.Controls["certificates"]).SelectedIndex = 0;
                    ((Button)form.Controls["buttonOK"]).PerformClick();
                });
                Assert.Equal(Thumbprint(web), chosen.Thumbprint);
            }
        }

        [Fact]
        public void ExportCertificateWritesPfxAndCer()
        {
            using (Certificates certificates = new Certificates())
            {
                // Exportable is required so that ExportCertificate can write the private key into
                // the .pfx.
                X509Certificate2 cert = new X509Certificate2(certificates.Make("web", Machine), Certificates.Password, X509KeyStorageFlags.Exportable);
                // 1 means success; the reloaded file must carry the private key and the same
                // thumbprint.
                Assert.Equal(1, CertificateUtil.ExportCertificate(cert, Agent.Root + "/out.pfx", "secret"));
                X509Certificate2 pfx = new X509Certificate2(Agent.Root + "/out.pfx", "secret");
                Assert.True(pfx.HasPrivateKey);
                Assert.Equal(cert.Thumbprint, pfx.Thumbprint);
                // A null password writes the .cer form, which loads back with the same thumbprint.
                Assert.Equal(1, CertificateUtil.ExportCertificate(cert, Agent.Root + "/out.cer", null));
                Assert.Equal(cert.Thumbprint, new X509Certificate2(Agent.Root + "/out.cer").Thumbprint);
                // A null certificate returns -1.
                Assert.Equal(-1, CertificateUtil.ExportCertificate(null, Agent.Root + "/none.cer", null));
            }
        }

        private static string Thumbprint(string pfx)
        {
            return new X509Certificate2(pfx, Certificates.Password).Thumbprint;
        }

        /// <summary>
        /// Asks for a server certificate on a UI thread and answers the window it opens.
        /// </summary>
        private static X509Certificate2 Choose(Action<Form> answer)
        {
            X509Certificate2 chosen = null;
            // GetLocalMachineCertificate blocks until its window closes, so it runs on its own
            // thread while the test answers the window; chosen is read only after Join.
            Thread ui = new Thread(() => chosen = CertificateUtil.GetLocalMachineCertificate(true, IntPtr.Zero));
            // WinForms windows need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Func<Form> shown = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
            Agent.WaitFor(() => shown() != null, "the window");
            Form form = shown();
            // Invoke runs the answer on the window's own thread, which owns its controls.
            form.Invoke((Action)(() => answer(form)));
            // Fails the test if the window is still open after 10 seconds.
            Assert.True(ui.Join(10000));
            return chosen;
        }
    }
}
