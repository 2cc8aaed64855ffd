using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Lorvevex.Printing
{
    /// <summary>
    /// Gera os PDF da aplicação (lista de produtos e "cápsula" de uma entrada) em A4, com PDFsharp:
    /// título, linhas de cabeçalho, tabela com o cabeçalho repetido em cada página, linhas de
    /// resumo, rodapé e numeração de páginas.
    /// </summary>
    public static class PdfExporter
    {
        private const double Margin = 40;
        private const double RowHeight = 18;
        private const string FontFamily = "Segoe UI";

        static PdfExporter()
        {
            // Used only when a font is not found on the system, e.g. under Mono on Linux.
            if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        public static bool Export(IWin32Window owner, string suggestedFileName, string title, List<string> headerLines,
            List<PdfColumn> columns, List<string[]> rows, List<string> summary, Image logo, string footer, bool secondCopy)
        {
            using (var dlg = new SaveFileDialog { Filter = "Documento PDF (*.pdf)|*.pdf", FileName = suggestedFileName })
            {
                if (dlg.ShowDialog(owner) != DialogResult.OK) return false;
                try
                {
                    Build(title, headerLines, columns, rows, summary, logo, footer, secondCopy).Save(dlg.FileName);
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(owner, "Não foi possível guardar o PDF: " + ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
        }

        public static bool ExportEntradaCapsule(IWin32Window owner, string fileName, string storeName, string storeAddress,
            string storeContact, string storeFiscalId, DateTime documentDate, string documentNumberText, bool printedBefore,
            string sourceFileName, DateTime importedAt, string currency, decimal exchangeRate,
            List<PdfColumn> columns, List<string[]> rows, List<string> totals, Image storeLogo)
        {
            return Export(owner, fileName, CapsuleTitle,
                CapsuleHeaderLines(storeName, documentDate, documentNumberText, sourceFileName, importedAt, currency, exchangeRate),
                columns, rows, totals, storeLogo, CapsuleFooter(storeAddress, storeContact, storeFiscalId), printedBefore);
        }

        /// <summary>
        /// Writes the same document as ExportEntradaCapsule to a temporary file and opens it with
        /// the system's PDF viewer.
        /// </summary>
        public static void PreviewEntradaCapsule(IWin32Window owner, string storeName, string storeAddress,
            string storeContact, string storeFiscalId, DateTime documentDate, string documentNumberText, bool printedBefore,
            string sourceFileName, DateTime importedAt, string currency, decimal exchangeRate,
            List<PdfColumn> columns, List<string[]> rows, List<string> totals, Image storeLogo)
        {
            string path = Path.Combine(Path.GetTempPath(), "Lorvevex_Capsula_" + Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                Build(CapsuleTitle,
                    CapsuleHeaderLines(storeName, documentDate, documentNumberText, sourceFileName, importedAt, currency, exchangeRate),
                    columns, rows, totals, storeLogo, CapsuleFooter(storeAddress, storeContact, storeFiscalId), printedBefore).Save(path);
                // Windows opens the file with its associated viewer; elsewhere (Mono) xdg-open does.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false }
                    : new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(owner, "Não foi possível pré-visualizar o PDF: " + ex.Message, CapsuleTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private const string CapsuleTitle = "Entrada de Stock";

        private static List<string> CapsuleHeaderLines(string storeName, DateTime documentDate, string documentNumberText,
            string sourceFileName, DateTime importedAt, string currency, decimal exchangeRate)
        {
            var lines = new List<string> { "Loja: " + storeName, "Data: " + documentDate.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) };
            if (!string.IsNullOrWhiteSpace(documentNumberText))
                lines.Add("Documento: " + documentNumberText);
            lines.Add(string.Format(CultureInfo.InvariantCulture, "Ficheiro: {0} (importado em {1:dd/MM/yyyy HH:mm})", sourceFileName, importedAt));
            lines.Add(string.Format(CultureInfo.InvariantCulture, "Moeda: {0}    Câmbio: {1:0.00}", currency, exchangeRate));
            return lines;
        }

        /// <summary>The store's address, contact and NUIT, leaving out the blank ones.</summary>
        private static string CapsuleFooter(string address, string contact, string fiscalId)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(address)) parts.Add(address.Trim());
            if (!string.IsNullOrWhiteSpace(contact)) parts.Add("Contacto: " + contact.Trim());
            if (!string.IsNullOrWhiteSpace(fiscalId)) parts.Add("NUIT: " + fiscalId.Trim());
            return string.Join("  •  ", parts);
        }

        private static PdfDocument Build(string title, List<string> headerLines, List<PdfColumn> columns, List<string[]> rows,
            List<string> summary, Image logo, string footer, bool secondCopy)
        {
            var titleFont = new XFont(FontFamily, 16, XFontStyleEx.Bold);
            var boldFont = new XFont(FontFamily, 9, XFontStyleEx.Bold);
            var font = new XFont(FontFamily, 9, XFontStyleEx.Regular);
            var smallFont = new XFont(FontFamily, 7.5, XFontStyleEx.Regular);

            var doc = new PdfDocument();
            doc.Info.Title = title;
            var pages = new List<PdfPage>();
            XGraphics gfx = null;
            double width = 0, bottom = 0, y = 0;

            Action newPage = () =>
            {
                if (gfx != null) gfx.Dispose();
                PdfPage page = doc.AddPage();
                page.Size = PageSize.A4;
                pages.Add(page);
                gfx = XGraphics.FromPdfPage(page);
                width = page.Width.Point - 2 * Margin;
                bottom = page.Height.Point - Margin - 24;
                y = Margin;
            };
            newPage();

            // Logo on the left, title beside it, and the second-copy mark on the right.
            double titleX = Margin;
            if (logo != null)
            {
                var png = new MemoryStream();
                logo.Save(png, ImageFormat.Png);
                png.Position = 0;
                XImage image = XImage.FromStream(png);
                double scale = Math.Min(110 / image.PointWidth, 50 / image.PointHeight);
                gfx.DrawImage(image, Margin, y, image.PointWidth * scale, image.PointHeight * scale);
                titleX += image.PointWidth * scale + 12;
            }
            gfx.DrawString(title, titleFont, XBrushes.Black, new XRect(titleX, y, width, 24), XStringFormats.TopLeft);
            if (secondCopy)
                gfx.DrawString("2ª via", titleFont, XBrushes.DarkRed, new XRect(Margin, y, width, 24), XStringFormats.TopRight);
            y += logo != null ? 58 : 32;

            foreach (string line in headerLines ?? new List<string>())
            {
                gfx.DrawString(line, font, XBrushes.Black, new XRect(Margin, y, width, 14), XStringFormats.TopLeft);
                y += 14;
            }
            y += 8;

            // Column widths follow each column's weight.
            float totalWeight = 0;
            foreach (PdfColumn c in columns) totalWeight += c.Weight;
            Action drawHeader = () =>
            {
                gfx.DrawRectangle(XBrushes.Gainsboro, Margin, y, width, RowHeight);
                DrawRow(gfx, columns, columns.ConvertAll(c => c.Header).ToArray(), boldFont, y, width, totalWeight);
                y += RowHeight;
            };
            drawHeader();
            foreach (string[] row in rows)
            {
                if (y + RowHeight > bottom)
                {
                    newPage();
                    drawHeader();
                }
                DrawRow(gfx, columns, row, font, y, width, totalWeight);
                y += RowHeight;
                gfx.DrawLine(XPens.LightGray, Margin, y, Margin + width, y);
            }

            y += 10;
            foreach (string line in summary ?? new List<string>())
            {
                if (y + 14 > bottom) newPage();
                gfx.DrawString(line, boldFont, XBrushes.Black, new XRect(Margin, y, width, 14), XStringFormats.TopLeft);
                y += 14;
            }
            gfx.Dispose();

            // Footer and page numbers go on last, once the page count is known.
            for (int i = 0; i < pages.Count; i++)
            {
                using (XGraphics g = XGraphics.FromPdfPage(pages[i], XGraphicsPdfPageOptions.Append))
                {
                    double footerY = pages[i].Height.Point - Margin - 12;
                    if (!string.IsNullOrWhiteSpace(footer))
                        g.DrawString(footer, smallFont, XBrushes.DimGray, new XRect(Margin, footerY, width, 12), XStringFormats.TopLeft);
                    g.DrawString(string.Format(CultureInfo.InvariantCulture, "Página {0} de {1}", i + 1, pages.Count),
                        smallFont, XBrushes.DimGray, new XRect(Margin, footerY, width, 12), XStringFormats.TopRight);
                }
            }
            return doc;
        }

        private static void DrawRow(XGraphics gfx, List<PdfColumn> columns, string[] cells, XFont font, double y, double width, float totalWeight)
        {
            double x = Margin;
            for (int i = 0; i < columns.Count; i++)
            {
                double colWidth = width * columns[i].Weight / totalWeight;
                string text = Fit(gfx, i < cells.Length ? cells[i] ?? string.Empty : string.Empty, font, colWidth - 8);
                XStringFormat format = columns[i].Align == StringAlignment.Far ? XStringFormats.CenterRight
                    : columns[i].Align == StringAlignment.Center ? XStringFormats.Center
                    : XStringFormats.CenterLeft;
                gfx.DrawString(text, font, XBrushes.Black, new XRect(x + 4, y, colWidth - 8, RowHeight), format);
                x += colWidth;
            }
        }

        /// <summary>Shortens a cell with "…" so that it stays inside its column.</summary>
        private static string Fit(XGraphics gfx, string text, XFont font, double maxWidth)
        {
            if (gfx.MeasureString(text, font).Width <= maxWidth) return text;
            while (text.Length > 0 && gfx.MeasureString(text + "…", font).Width > maxWidth)
                text = text.Substring(0, text.Length - 1);
            return text + "…";
        }
    }
}
