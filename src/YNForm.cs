using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElbeTix
{
    /// <summary>
    /// A modal message with the wizard's colours and the buttons its subclasses add.
    /// </summary>
    public class AveDialog : Form
    {
        protected Label CreateDialog(string name)
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            this.ControlBox = false;
            this.BackColor = Color.FromArgb(40, 70, 120);
            this.ClientSize = new Size(360, 112);
            this.Text = "DocAve v5 Agent";
            Label label = new Label();
            label.Name = name;
            label.ForeColor = Color.White;
            label.Font = new Font("Arial", 9F);
            label.Location = new Point(16, 16);
            label.Size = new Size(328, 44);
            this.Controls.Add(label);
            return label;
        }

        protected Button AddButton(string name, string text, int x, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.BackColor = SystemColors.Control;
            button.Location = new Point(x, 62);
            button.Size = new Size(80, 26);
            button.Click += click;
            button.Click += delegate { this.Close(); };
            this.Controls.Add(button);
            return button;
        }
    }

    /// <summary>
    /// Yes/No confirmation of the welcome page's options; both answers are set by either button.
    /// </summary>
    public class YNForm : AveDialog
    {
        public static bool isUnregisterAgent = false;
        public static bool isArchiveAgent = false;
        public Label YNForm_LB_ErrorMessage;

        public YNForm()
        {
            YNForm_LB_ErrorMessage = CreateDialog("YNForm_LB_ErrorMessage");
            this.AcceptButton = AddButton("buttonYes", "Yes", 172, delegate { isUnregisterAgent = isArchiveAgent = true; });
            this.CancelButton = AddButton("buttonNo", "No", 264, delegate { isUnregisterAgent = isArchiveAgent = false; });
        }
    }

    /// <summary>
    /// Asks whether IIS is reset when the wizard finishes.
    /// </summary>
    public class IISYNForm : AveDialog
    {
        public static bool isNext = false;
        public Label YNForm_LB_ErrorMessage;

        public IISYNForm()
        {
            YNForm_LB_ErrorMessage = CreateDialog("YNForm_LB_ErrorMessage");
            this.AcceptButton = AddButton("buttonYes", "Yes", 172, delegate { isNext = true; });
            this.CancelButton = AddButton("buttonNo", "No", 264, delegate { isNext = false; });
        }
    }

    public class ErrorForm : AveDialog
    {
        public Label ErrorForm_LB_ErrorMessage;

        public ErrorForm()
        {
            ErrorForm_LB_ErrorMessage = CreateDialog("ErrorForm_LB_ErrorMessage");
            this.AcceptButton = AddButton("buttonOK", "OK", 264, delegate { });
        }
    }

    public class WarningForm : Form
    {
    }
}
