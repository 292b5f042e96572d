using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ElbeTix
{
    /// <summary>
    /// The wizard's skin: the frame strips its owner-drawn controls paint from.
    /// </summary>
    public class SkinImage : Component
    {
        /// <summary>
        /// Check-box frames: Normal, MouseOver, MouseDown and disabled (3), then the same for
        /// checked (+4) and indeterminate (+8).
        /// </summary>
        public static ImageObject checkbox = new ImageObject("ElbeTix.Images.checkbox.png", 13, Rectangle.Empty);

        public Schemes Scheme = Schemes.Xp;
    }

    public class SkinDraw
    {
        /// <summary>
        /// Draws frame index of the strip into rect.
        /// </summary>
        public static void DrawFrame(Graphics g, ImageObject obj, Rectangle rect, int index)
        {
            Rectangle src = new Rectangle(obj.Width * index, 0, obj.Width, obj.Height);
            g.DrawImage(obj.img, rect, src, GraphicsUnit.Pixel);
        }
    }

    public class BitmapRegion
    {
        /// <summary>
        /// Cuts the control's Region from its BackgroundImage, stretched to the control's size;
        /// with skipTransparent, fully transparent pixels are left out.
        /// </summary>
        public static void CreateControlRegion(Control control, bool skipTransparent)
        {
            if (control.BackgroundImage == null)
            {
                return;
            }
            using (Bitmap bitmap = new Bitmap(control.BackgroundImage, control.Size))
            {
                GraphicsPath path = new GraphicsPath();
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        if (skipTransparent && bitmap.GetPixel(x, y).A == 0)
                        {
                            continue;
                        }
                        int start = x;
                        while (x < bitmap.Width && !(skipTransparent && bitmap.GetPixel(x, y).A == 0))
                        {
                            x++;
                        }
                        path.AddRectangle(new Rectangle(start, y, x - start, 1));
                    }
                }
                control.Region = new Region(path);
            }
        }
    }
}
