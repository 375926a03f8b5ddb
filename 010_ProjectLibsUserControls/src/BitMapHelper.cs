/*
 * Converts a WPF BitmapImage into a System.Drawing Bitmap by encoding it as BMP into a memory
 * stream and decoding that stream.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace ProjectLibsUserControls
{
    /// <summary>
    /// Bitmap conversions shared by the tiles and the program's details pane.
    /// </summary>
    public static class BitMapHelper
    {
        public static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new Bitmap(outStream);

                // A copy is returned because a Bitmap read from a stream needs that stream kept
                // open, and this one is disposed on return.
                return new Bitmap(bitmap);
            }
        }
    }
}
