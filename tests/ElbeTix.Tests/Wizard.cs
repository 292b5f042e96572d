/*
 * Runs AgentUninstall on its own STA thread with Application.Run, and lets test code reach it only
 * through Invoke and BeginInvoke. The constructor returns once the form is shown, has closed, or
 * an ErrorForm is open. Get and Control run on the UI thread and wait for the result, while Click
 * and Check post without waiting so a modal dialog cannot block the test. Answer then finds that
 * dialog in Application.OpenForms. Dispose closes a form that is still open and requires the
 * thread to end within ten seconds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ElbeTix.Tests
{
    /// <summary>
    /// Runs the wizard as Main does, on a UI thread of its own, and drives its controls and dialogs.
    /// </summary>
    public sealed class Wizard : IDisposable
    {
        public AgentUninstall Form;
        private readonly Thread ui;
        private bool shown;
        private bool closed;

        public Wizard()
        {
            ui = new Thread(() =>
            {
                AgentUninstall form = new AgentUninstall();
                form.Shown += delegate { shown = true; };
                Form = form;
                Application.Run(form);
                closed = true;
            });
            // WinForms needs a single-threaded apartment on the thread that runs the form.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Agent.WaitFor(() => closed || shown || OpenDialog<ErrorForm>() != null, "the wizard");
        }

        public bool Closed { get { return closed; } }

        public T Get<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public TControl Control<TControl>(string name) where TControl : Control
        {
            // Find searches nested controls too. For an unknown name it returns an empty array, so
            // the indexing throws.
            return (TControl)Get(() => Form.Controls.Find(name, true)[0]);
        }

        /// <summary>
        /// Clicks a control as the mouse does, without waiting, since a click may open a dialog.
        /// </summary>
        public void Click(string name)
        {
            Control control = Control<Control>(name);
            // Calls the protected OnClick by reflection, which raises Click on any control type,
            // including those without PerformClick.
            Form.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty })));
        }

        public void Check(string name, bool check)
        {
            CheckBox box = Control<CheckBox>(name);
            Form.BeginInvoke((Action)(() => box.Checked = check));
        }

        public static TDialog OpenDialog<TDialog>() where TDialog : Form
        {
            return Application.OpenForms.OfType<TDialog>().FirstOrDefault();
        }

        /// <summary>
        /// Waits for the dialog, reads its message, and presses one of its buttons.
        /// </summary>
        public static string Answer<TDialog>(string button) where TDialog : Form
        {
            Agent.WaitFor(() => OpenDialog<TDialog>() != null && OpenDialog<TDialog>().Visible, typeof(TDialog).Name);
            TDialog dialog = OpenDialog<TDialog>();
            // Reading the message and pressing the button happen in one Invoke on the dialog's
            // thread. The message is taken from the first Label among the dialog's direct
            // controls.
            return (string)dialog.Invoke((Func<string>)(() =>
            {
                string message = dialog.Controls.OfType<Label>().First().Text;
                ((Button)dialog.Controls[button]).PerformClick();
                return message;
            }));
        }

        public void WaitForFinish()
        {
            Agent.WaitFor(() => Control<Panel>("panelFinish").Visible, "the finish panel", 60);
        }

        public void Dispose()
        {
            if (!closed)
            {
                Form.Invoke((Action)Form.Close);
            }
            Assert.True(ui.Join(10000), "the wizard's thread did not end");
        }
    }
}
