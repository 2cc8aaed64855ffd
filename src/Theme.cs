/*
 * Builds each colour and font once, on first use of Theme, and holds them in static readonly
 * fields, so every reader shares the same instances. The references can't be replaced, but the
 * Font objects themselves can be disposed, so code that uses them must leave that to no one.
 */
using System.Drawing;

namespace Lorvevex
{
    /// <summary>
    /// Cores e tipos de letra partilhados por todas as janelas e painéis.
    /// </summary>
    public static class Theme
    {
        /// <summary>
        /// Three-argument FromArgb gives alpha 255, so every colour here is fully opaque.
        /// </summary>
        public static readonly Color Blue = Color.FromArgb(0, 84, 166);
        public static readonly Color BlueDark = Color.FromArgb(0, 62, 125);
        public static readonly Color BlueLight = Color.FromArgb(228, 239, 251);
        public static readonly Color Danger = Color.FromArgb(200, 35, 51);
        public static readonly Color DisabledFill = Color.FromArgb(222, 226, 230);
        public static readonly Color Ink = Color.FromArgb(33, 37, 41);
        public static readonly Color LightGray = Color.FromArgb(244, 246, 249);
        public static readonly Color MidGray = Color.FromArgb(160, 168, 178);
        public static readonly Color SidebarDark = Color.FromArgb(24, 34, 48);
        public static readonly Color SidebarDarkHover = Color.FromArgb(40, 54, 74);
        public static readonly Color Slate = Color.FromArgb(73, 84, 100);
        public static readonly Color Success = Color.FromArgb(25, 135, 84);

        /// <summary>
        /// Sizes are in points, the Font constructor's default unit.
        /// </summary>
        public static readonly Font FontRegular = new Font("Segoe UI", 9.75f, FontStyle.Regular);
        /// <summary>
        /// The semibold weight comes from the family name, not from the style, which stays Regular;
        /// with a Bold style this would look like FontBold.
        /// </summary>
        public static readonly Font FontSemibold = new Font("Segoe UI Semibold", 9.75f, FontStyle.Regular);
        public static readonly Font FontBold = new Font("Segoe UI", 9.75f, FontStyle.Bold);
        public static readonly Font FontSmall = new Font("Segoe UI", 8.25f, FontStyle.Regular);
        public static readonly Font FontField = new Font("Segoe UI", 10.5f, FontStyle.Regular);
        public static readonly Font FontHeading = new Font("Segoe UI Semibold", 14f, FontStyle.Regular);
    }
}
