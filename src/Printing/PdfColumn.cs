/*
 * Describes one PDF table column: header text, relative width weight and text alignment,
 * defaulting to near.
 */
using System.Drawing;

namespace Lorvevex.Printing
{
    public class PdfColumn
    {
        public string Header;
        public float Weight = 1f;
        public StringAlignment Align;

        public PdfColumn(string header, float weight, StringAlignment align = StringAlignment.Near)
        {
            Header = header;
            Weight = weight;
            Align = align;
        }
    }
}
