using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace System.Drawing
{
    public static class ImageUtilities
    {
        /// <summary>
        /// Resizes an image to the specified width and height
        /// </summary>
        /// <param name="image">Original image</param>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        /// <param name="disposeOriginalImage">True to dispose the original image</param>
        /// <returns>The new resized image</returns>
        /// <see cref="http://www.codeproject.com/Questions/757107/Convert-An-ImageStream-To-Bitmap"/>
        public static Bitmap ResizeImage(this Image image, int width, int height, bool disposeOriginalImage)
        {
            // A non-positive size is raised to 1 because Bitmap throws on zero or negative
            // dimensions.
            if (width <= 0)
                width = 1;

            if (height <= 0)
                height = 1;

            Bitmap newBitmap = new Bitmap(width, height);

            using (var g = Graphics.FromImage(newBitmap))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                // The image is stretched to fill the new size, so the aspect ratio is not kept.
                g.DrawImage(image, 0, 0, newBitmap.Width, newBitmap.Height);
            }


            // Disposal happens only after drawing, because the source must stay valid until
            // DrawImage finishes.
            if(disposeOriginalImage)
                image.Dispose();

            return newBitmap;
        }

        /// <summary>
        /// Makes an existing image transparent to some extent. The process creates a copy
        /// of the given image, which might be disposed if not being used anymore.
        /// </summary>
        /// <param name="image">The image</param>
        /// <param name="opacity">Opacity</param>
        /// <returns>A copy of the given image with the specified opacity</returns>
        public static Image Transparentify(this Image image, float opacity)
        {
            if (image == null)
                return null;

            // Opacity must be between 0 (fully transparent) and 1 (unchanged).
            if (opacity < 0.0f || opacity > 1.0f)
                throw new ArgumentException();

            // See: http://www.codeproject.com/KB/GDI-plus/CsTranspTutorial2.aspx
            Bitmap bmp = new Bitmap(image.Width, image.Height);
            Graphics gfx = Graphics.FromImage(bmp);

            ColorMatrix matrix = new ColorMatrix();

            // Matrix33 scales the alpha channel, so 0.5 halves every pixel's alpha.
            matrix.Matrix33 = opacity;

            var attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            gfx.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);

            gfx.Dispose();

            return bmp;
        }
    }
}
