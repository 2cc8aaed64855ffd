using System.Drawing;
using System.IO;

namespace Lorvevex
{
    /// <summary>
    /// Imagens e ícones que acompanham o executável, na pasta Assets ao lado dele.
    /// </summary>
    public static class Assets
    {
        public static string PathOf(string fileName)
        {
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName);
        }

        /// <summary>A missing or unreadable file gives null.</summary>
        public static Image Load(string fileName)
        {
            try { return LoadFile(PathOf(fileName)); }
            catch { return null; }
        }

        /// <summary>
        /// The image at that path, or null when the file is missing. It is read into memory and
        /// copied, so the file is not locked and can be replaced while the image is shown.
        /// </summary>
        internal static Image LoadFile(string path)
        {
            if (!File.Exists(path)) return null;
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }
    }
}
