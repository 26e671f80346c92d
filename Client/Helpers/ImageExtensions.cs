using Gdk;

namespace Client.Helpers
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The image of the bytes; null when there are none.
        /// </summary>
        public static Pixbuf ToPixbuf(this byte[] image)
        {
            return image.Length == 0 ? null : new Pixbuf(image);
        }
    }
}
