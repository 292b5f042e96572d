/*
 * A check box that draws its box from the SkinImage.checkbox skin instead of the stock glyph. The
 * mouse overrides move a private State between Normal, MouseOver and MouseDown and call
 * Invalidate. OnPaint then combines that state with Enabled and CheckState into a frame index for
 * SkinDraw.DrawFrame. When the skin image is null, it falls back to the default painting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ElbeTix
{
    public class AveCheckBox : CheckBox
    {
        /// <summary>
        /// OnPaint uses the integer value of this field as the base frame index, so the order of
        /// the State members matters.
        /// </summary>
        State state = State.Normal;

        public AveCheckBox()
            : base()
        {
            // The control must support a transparent back colour before BackColor can be set to
            // Transparent, because WinForms rejects a transparent BackColor otherwise.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// 按钮在Normal状态下，鼠标移动到按钮上方时
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            state = State.MouseOver;
            Invalidate();
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// 按钮在Hove状态下或者Down状态下，鼠标离开的时候
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            state = State.Normal;
            Invalidate();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// 按钮在Hove或者Normal状态下，鼠标按下的时候
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button moves the box to its pressed frame; other buttons pass straight
            // to the base handler.
            if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
            {
                base.OnMouseDown(e);
                return; // Only change image for left button
            }

            state = State.MouseDown;
            Invalidate();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// 按钮在Down状态下断开鼠标
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A release of any other button still repaints, but it keeps the current state.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                state = State.Normal;
            }

            Invalidate();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// 按钮的显示修改
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (SkinImage.checkbox.img == null)
            {
                base.OnPaint(e);
                return;
            }

            // The frame index is built as follows: the state value is the base, a disabled control
            // forces 3, Checked adds 4 and Indeterminate adds 8. For example, a disabled checked
            // box uses frame 3 + 4 = 7, and a disabled indeterminate one uses 11.
            int index = (int)state;
            if (!this.Enabled)
            {
                index = 3;
            }

            if (this.CheckState == CheckState.Checked)
            {
                index += 4;
            }

            if (this.CheckState == CheckState.Indeterminate)
            {
                index += 8;
            }

            Rectangle rect = this.ClientRectangle;
            Rectangle rect2 = rect;
            Graphics g = e.Graphics;

            // The base paint runs first so the text and background are drawn, and then the skin
            // frame is painted over the box area.
            base.OnPaint(e);

            // The box is a square the size of the system menu check mark, centred vertically. For
            // example, with Height 20 and a size of 13, it spans from (20-13)/2 = 3 to (20+13)/2 =
            // 16.
            int crect = SystemInformation.MenuCheckSize.Width;
            // Only MiddleLeft places the box at the left edge; every other alignment puts it one
            // pixel in from the right edge.
            if (this.CheckAlign == ContentAlignment.MiddleLeft)
            {
                rect2 = Rectangle.FromLTRB(0, (rect2.Height - crect) / 2, crect, (rect2.Height + crect) / 2);
            }
            else
            {
                rect2 = Rectangle.FromLTRB(rect2.Right - crect - 1, (rect2.Height - crect) / 2, rect2.Right, (rect2.Height + crect) / 2);
            }
            SkinDraw.DrawFrame(g, SkinImage.checkbox, rect2, index);
        }
    }
}
