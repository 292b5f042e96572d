// Stand-in for System.Security.dll's X509Certificate2UI, which throws NotImplementedException on
// Mono: a small modal dialog listing the certificates, returning the one chosen.
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public enum X509SelectionFlag
    {
        SingleSelection = 0,
        MultiSelection = 1,
    }

    public static class X509Certificate2UI
    {
        /// <summary>
        /// The chosen certificates; empty when the dialog is cancelled.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form form = new Form())
            {
                form.Text = title;
                form.ClientSize = new Size(480, 280);
                form.StartPosition = FormStartPosition.CenterScreen;
                Label label = new Label { Text = message, Location = new Point(8, 8), Size = new Size(464, 20) };
                ListBox list = new ListBox { Name = "certificates", Location = new Point(8, 32), Size = new Size(464, 200) };
                list.SelectionMode = selectionFlag == X509SelectionFlag.MultiSelection ? SelectionMode.MultiExtended : SelectionMode.One;
                foreach (X509Certificate2 cert in certificates)
                {
                    list.Items.Add(cert.Subject + "  (" + cert.Thumbprint + ")");
                }
                Button ok = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(304, 244) };
                Button cancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(392, 244) };
                form.Controls.AddRange(new Control[] { label, list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (int index in list.SelectedIndices)
                    {
                        selected.Add(certificates[index]);
                    }
                }
            }
            return selected;
        }
    }
}
