/*
 * Loads a bitmap embedded in the assembly and treats it as a horizontal strip of Count equal
 * frames, working out the width of a single frame.
 */
namespace ElbeTix
{
    using System.Drawing;
    using System.Reflection;
    using System.Resources;

    public class ImageObject
    {
        public Bitmap img;
        public int Width;
        public int Height;
        public int Count;
        public Rectangle lr;

        /// <summary>
        /// Width is the full image width divided by count. A 300-pixel strip with count 3 gives
        /// 100-pixel frames. If the resource is not found, img is null and Width and Height stay 0.
        /// If it is found and count is 0, the division throws.
        /// </summary>
        public ImageObject(string str, int count, Rectangle r)
        {
            this.Count = count;
            this.lr = r;
            this.img = this.GetResBitmap(str);
            if (this.img != null)
            {
                this.Width = this.img.Width / this.Count;
                this.Height = this.img.Height;
            }
        }

        /// <summary>
        /// The bitmap is disposed only when the garbage collector finalizes this object. There is
        /// no Dispose method to release it earlier.
        /// </summary>
        ~ImageObject()
        {
            if (this.img != null)
            {
                this.img.Dispose();
            }
        }

        /// <summary>
        /// Looks for a manifest resource whose name is exactly equal to str, case included, and
        /// returns its stream. It returns null if there is none.
        /// </summary>
        protected System.IO.Stream FindStream(string str)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            foreach (string str2 in executingAssembly.GetManifestResourceNames())
            {
                if (str2 == str)
                {
                    return executingAssembly.GetManifestResourceStream(str2);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no resource matches. Otherwise it wraps the stream in a Bitmap and
        /// never closes the stream itself.
        /// </summary>
        protected Bitmap GetResBitmap(string str)
        {
            System.IO.Stream stream = this.FindStream(str);
            if (stream == null)
            {
                return null;
            }
            return new Bitmap(stream);
        }
    }
}
