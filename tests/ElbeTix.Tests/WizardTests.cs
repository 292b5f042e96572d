/*
 * Drives the uninstall wizard through Wizard. It covers the confirmation prompts behind the
 * welcome options, the progress and finish pages, and the IIS reset question. It also covers the
 * borderless window's own minimize, drag and close, and how check boxes paint from the skin image.
 * Each test prepares the machine with Agent.Install, then checks the form's controls, the recorded
 * tool calls and the file system.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ElbeTix.Tests
{
    public class WizardTests
    {
        [Fact]
        public void WelcomeOptionsAskBeforeTheyHold()
        {
            Agent.Install();
            using (Wizard wizard = new Wizard())
            {
                // Ticking UnregisterAgent asks first, and Yes keeps the tick. Unticking asks
                // nothing, and No after a fresh tick clears the box again.
                wizard.Check("UnregisterAgent", true);
                Assert.Equal("The agent will be removed from the manager. Do you want to unregister it?", Wizard.Answer<YNForm>("buttonYes"));
                Agent.WaitFor(() => Wizard.OpenDialog<YNForm>() == null, "the dialog to close");
                Assert.True(wizard.Control<CheckBox>("UnregisterAgent").Checked);
                wizard.Check("UnregisterAgent", false);
                wizard.Check("UnregisterAgent", true);
                Wizard.Answer<YNForm>("buttonNo");
                Agent.WaitFor(() => !wizard.Control<CheckBox>("UnregisterAgent").Checked, "the box to clear");

                // RemoveArchive also drives the static AgentUninstall.UninstallWsp. Yes sets it,
                // unticking clears it without a prompt, and No clears both the flag and the box.
                wizard.Check("RemoveArchive", true);
                Assert.Equal("The solutions will be removed from the entire farm. Do you want to remove them?", Wizard.Answer<YNForm>("buttonYes"));
                Agent.WaitFor(() => AgentUninstall.UninstallWsp, "UninstallWsp");
                wizard.Check("RemoveArchive", false);
                Agent.WaitFor(() => !AgentUninstall.UninstallWsp, "UninstallWsp to clear with the box");
                wizard.Check("RemoveArchive", true);
                Wizard.Answer<YNForm>("buttonNo");
                Agent.WaitFor(() => !AgentUninstall.UninstallWsp && !wizard.Control<CheckBox>("RemoveArchive").Checked, "UninstallWsp to clear");
            }
        }

        [Fact]
        public void UninstallShowsItsProgressThenTheFinishPage()
        {
            Agent.Install();
            // Two hundred extra log files give the delete step files whose paths the progress
            // label must show.
            for (int i = 0; i < 200; i++)
            {
                Agent.Write("logs/file" + i + ".log", "x");
            }
            using (Wizard wizard = new Wizard())
            {
                Label step = wizard.Control<Label>("panelInst_LB_DeleteFileName");
                List<string> shown = new List<string>();
                // The handler is attached on the UI thread, where TextChanged fires. The list is
                // later copied there too.
                wizard.Get(() => { step.TextChanged += delegate { shown.Add(step.Text); }; return 0; });
                // SharePoint 2007 was found at the start; its Location can no longer be read.
                Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Shared Tools\Web Server Extensions\12.0", true).DeleteValue("Location");
                wizard.Click("buttonNext");
                Agent.WaitFor(() => wizard.Control<Panel>("panelInst").Visible, "the progress page");
                Assert.False(wizard.Control<Panel>("panelWelcome").Visible);
                wizard.WaitForFinish();
                Assert.False(wizard.Control<Panel>("panelInst").Visible);
                // The value is polled rather than read once, so a bar that fills shortly after the
                // finish page appears still passes.
                Agent.WaitFor(() => wizard.Control<AveProgressBar>("panelInst_AveProgressBar").Value == 100, "a full bar");
                string[] texts = wizard.Get(() => shown.ToArray());
                Assert.Contains("Removing the services...", texts);
                Assert.Contains("The services have been removed.", texts);
                Assert.Contains(texts, t => t.StartsWith(Agent.InstallPath));
                Assert.False(File.Exists(Agent.InstallPath + "logs/file0.log"));
                Assert.True(File.Exists(Agent.InstallPath + "data/keep.cfg"));
                Assert.True(File.Exists(Agent.InstallPath + "Tomcat/conf/server.xml"));
                Assert.True(wizard.Control<AveButton>("buttonNext").Enabled);
                Assert.Equal(new[] { "VSSDriver_x64.dll DllUnregisterServer", "VDIDriver_x64.dll DllUnregisterServer" }, Agent.DriverCalls());
            }
        }

        [Fact]
        public void FinishAsksAboutIisAndRemovesTheConfigurationData()
        {
            // aveCheckBox1 is set to the opposite of reset. With the box cleared and Yes pressed,
            // iisreset must run and the install folder must remain. With the box set and No
            // pressed, iisreset must not run and the folder must be removed.
            foreach (bool reset in new[] { true, false })
            {
                Agent.Install();
                using (Wizard wizard = new Wizard())
                {
                    wizard.Click("buttonNext");
                    wizard.WaitForFinish();
                    wizard.Check("aveCheckBox1", !reset);
                    wizard.Click("buttonNext");
                    Assert.Equal("Do you want to reset IIS now?", Wizard.Answer<IISYNForm>(reset ? "buttonYes" : "buttonNo"));
                    Agent.WaitFor(() => wizard.Closed, "the wizard to close");
                    Assert.True(reset == Agent.Tools().Any(t => t.Contains("/iisreset")), string.Join("\n", Agent.Tools()));
                    Assert.Equal(reset, Directory.Exists(Agent.InstallPath));
                }
            }
        }

        [Fact]
        public void BorderlessWindowMinimizesRestoresDragsAndCloses()
        {
            Agent.Install();
            using (Wizard wizard = new Wizard())
            {
                // Xvfb has no window manager to iconify the window, so the restore is its resize.
                wizard.Click("buttonMini");
                // After the minimize click settles, the one-pixel resize must set
                // AveButton.minimized. The flag must then clear by itself within five seconds.
                Agent.WaitFor(() => !AveButton.minimized, "the start's 400 ms");
                wizard.Get(() => wizard.Form.Height += 1);
                Assert.True(AveButton.minimized);
                Agent.WaitFor(() => !AveButton.minimized, "hover to come back", 5);

                Point start = wizard.Get(() => wizard.Form.Location);
                MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
                // The button is held on every move. The pointer travels 40 pixels in screen terms
                // from the first move to the last, and the form must follow by the same 40.
                for (int i = 0; i <= 4; i++)
                {
                    // The mouse goes 10 pixels right a step; the event has it in client coordinates.
                    int x = start.X + 100 + 10 * i - wizard.Get(() => wizard.Form.Location.X);
                    wizard.Get(() => move.Invoke(wizard.Form, new object[] { new MouseEventArgs(MouseButtons.Left, 0, x, 100, 0) }));
                }
                Assert.Equal(start.X + 40, wizard.Get(() => wizard.Form.Location.X));
                // A move with no button pressed must leave the form where it is.
                wizard.Get(() => move.Invoke(wizard.Form, new object[] { new MouseEventArgs(MouseButtons.None, 0, 300, 100, 0) }));
                Assert.Equal(start.X + 40, wizard.Get(() => wizard.Form.Location.X));

                wizard.Click("buttonClose");
                Agent.WaitFor(() => wizard.Closed, "close");
            }
            // A second wizard checks that Cancel also ends the form.
            using (Wizard wizard = new Wizard())
            {
                wizard.Click("buttonCancel");
                Agent.WaitFor(() => wizard.Closed, "cancel");
            }
        }

        [Fact]
        public void CheckBoxesPaintTheirStateThroughTheSkin()
        {
            Agent.Install();
            using (Wizard wizard = new Wizard())
            {
                AveCheckBox box = wizard.Control<AveCheckBox>("aveCheckBox1");
                Func<bool, Bitmap> paint = check => wizard.Get(() =>
                {
                    box.Checked = check;
                    Bitmap bitmap = new Bitmap(box.Width, box.Height);
                    box.DrawToBitmap(bitmap, new Rectangle(Point.Empty, box.Size));
                    return bitmap;
                });
                Bitmap unchecked_ = paint(false), checked_ = paint(true);
                Assert.NotNull(SkinImage.checkbox.img);
                // Only the first 16 pixel columns are compared, and at least one pixel there must
                // differ between the two states.
                Assert.Contains(Enumerable.Range(0, 16).SelectMany(x => Enumerable.Range(0, box.Height).Select(y => new Point(x, y))),
                    p => unchecked_.GetPixel(p.X, p.Y) != checked_.GetPixel(p.X, p.Y));

                // A strip whose frame i is red i * 16 tells which frame a disabled box draws.
                Bitmap strip = new Bitmap(13 * 13, 13), skin = SkinImage.checkbox.img;
                using (Graphics g = Graphics.FromImage(strip))
                {
                    for (int i = 0; i < 13; i++) g.FillRectangle(new SolidBrush(Color.FromArgb(i * 16, 0, 0)), i * 13, 0, 13, 13);
                }
                SkinImage.checkbox.img = strip;
                wizard.Get(() => box.Enabled = false);
                // The red channel at the centre of the check area reads back the frame index times
                // 16. A disabled box must draw frame 3 when unchecked and frame 7 when checked.
                int middle = SystemInformation.MenuCheckSize.Width / 2;
                Assert.Equal(new[] { 3 * 16, 7 * 16 }, new[] { false, true }.Select(check => (int)paint(check).GetPixel(middle, box.Height / 2).R).ToArray());
                // SkinImage.checkbox.img is static, so the real skin image is put back for later
                // tests.
                SkinImage.checkbox.img = skin;
            }
        }
    }
}
