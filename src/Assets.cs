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

        /// <summary>
        /// A missing or unreadable file gives null. The image is copied from memory, so the file
        /// is not kept open.
        /// </summary>
        public static Image Load(string fileName)
        {
            try
            {
                string path = PathOf(fileName);
                if (!File.Exists(path)) return null;
                using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                using (var image = Image.FromStream(stream))
                    return new Bitmap(image);
            }
            catch { return null; }
        }
    }
}
