namespace Lorvevex.Controls
{
    /// <summary>
    /// Icono vectorial que se dibuja al lado (izquierda) del texto de un botón.
    /// </summary>
    public enum ButtonGlyph
    {
        /// <summary>
        /// None makes GlyphPainter draw nothing.
        /// </summary>
        None,
        Search,
        Refresh,
        Download,
        Document,
        Check,
        User,
        Chart,
        Settings,
        Grid,
        Exit
    }
}
