/*
 * Reads the first worksheet of an .xlsx file by opening it as a zip package and reading its XML
 * parts with LINQ to XML. ReadFirstSheet loads the shared-string table first and finds the first
 * sheet's part through the workbook and its relationships. It hands both to ParseSheet, which
 * builds one case-insensitive dictionary per row keyed by the trimmed header names and uses
 * ParseRow and ColumnIndexFromReference to place each cell in its column. The records have the
 * same shape as those from CsvReader, except that cell values are not trimmed, and failures reach
 * the caller as ExcelReaderException with a message for the user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Lorvevex.Importing
{
    public class ExcelReaderException : Exception
    {
        public ExcelReaderException(string message) : base(message) { }
        public ExcelReaderException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Leitor de ficheiros Excel (.xlsx) sem dependência de Interop/EPPlus.</summary>
    public static class ExcelReader
    {
        /// <summary>
        /// Namespace of the SpreadsheetML elements (sheets, sheetData, row, c, v, si, t); every
        /// element lookup below is qualified with it.
        /// </summary>
        private static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        /// <summary>
        /// Namespace of the r:id attribute that links a sheet entry in workbook.xml to its
        /// relationship.
        /// </summary>
        private static readonly XNamespace Relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>Lê a primeira folha do ficheiro .xlsx e devolve as linhas como dicionários (cabeçalho -> célula).</summary>
        public static List<Dictionary<string, string>> ReadFirstSheet(string path)
        {
            if (!File.Exists(path))
                throw new ExcelReaderException("O ficheiro não foi encontrado: " + path);
            // Exceptions already worded for the user are rethrown unchanged by the first handler,
            // so the general handler at the end does not wrap them again.
            try
            {
                // FileShare.Read still lets other programs read the file, but opening fails with
                // an IOException when one holds it open for writing, and the IOException handler
                // reports that case.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    // Text cells only store an index into this table, so it is loaded before any
                    // sheet row is read.
                    List<string> sharedStrings = ReadSharedStrings(archive);
                    string sheetEntry = FindFirstSheetEntry(archive);
                    ZipArchiveEntry sheet = archive.GetEntry(sheetEntry);
                    if (sheet == null)
                        throw new ExcelReaderException("O ficheiro Excel não contém nenhuma folha de cálculo.");
                    return ParseSheet(sheet, sharedStrings);
                }
            }
            catch (ExcelReaderException) { throw; }
            catch (InvalidDataException ex)
            {
                // ZipArchive throws InvalidDataException when the file is not a zip package, as
                // with a legacy .xls file.
                throw new ExcelReaderException("O ficheiro não é um .xlsx válido. Se foi guardado como Excel 97-2003 (.xls), grave-o novamente como .xlsx.", ex);
            }
            catch (IOException ex)
            {
                if (IsSharingViolation(ex))
                    throw new ExcelReaderException("O ficheiro está a ser usado por outro programa (por exemplo, o Excel). Feche-o e tente novamente.", ex);
                throw new ExcelReaderException("Não foi possível ler o ficheiro Excel: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new ExcelReaderException("Não foi possível ler o ficheiro Excel: " + ex.Message, ex);
            }
        }

        private static bool IsSharingViolation(IOException ex)
        {
            // HRESULT para "o ficheiro está a ser usado por outro processo / bloqueado".
            return ex.HResult == unchecked((int)0x80070020) || ex.HResult == unchecked((int)0x80070021);
        }

        /// <summary>Descobre o caminho interno do ficheiro XML da primeira folha (normalmente .../worksheets/sheet1.xml).</summary>
        private static string FindFirstSheetEntry(ZipArchive archive)
        {
            try
            {
                // Any missing part, missing attribute, malformed XML or other exception leads to
                // the conventional path xl/worksheets/sheet1.xml.
                ZipArchiveEntry workbookEntry = archive.GetEntry("xl/workbook.xml");
                ZipArchiveEntry relsEntry = archive.GetEntry("xl/_rels/workbook.xml.rels");
                if (workbookEntry == null || relsEntry == null)
                    return "xl/worksheets/sheet1.xml";

                XDocument workbookXml;
                using (Stream s = workbookEntry.Open())
                    workbookXml = XDocument.Load(s);
                // The first sheet element in workbook.xml decides which sheet is read, not the
                // lowest-numbered sheet file.
                XElement firstSheet = workbookXml.Root.Element(Main + "sheets")
                    .Elements(Main + "sheet").FirstOrDefault();
                if (firstSheet == null)
                    return "xl/worksheets/sheet1.xml";
                string rId = (string)firstSheet.Attribute(Relationships + "id");
                if (string.IsNullOrEmpty(rId))
                    return "xl/worksheets/sheet1.xml";

                XDocument relsXml;
                using (Stream s = relsEntry.Open())
                    relsXml = XDocument.Load(s);
                // Relationship elements use the package namespace, not Main, and their Id and
                // Target attributes are unqualified.
                XNamespace pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
                XElement relationship = relsXml.Root.Elements(pkg + "Relationship")
                    .FirstOrDefault(r => (string)r.Attribute("Id") == rId);
                if (relationship == null)
                    return "xl/worksheets/sheet1.xml";

                string target = (string)relationship.Attribute("Target");
                if (string.IsNullOrEmpty(target))
                    return "xl/worksheets/sheet1.xml";
                // Targets are normally relative to the xl folder, so "worksheets/sheet2.xml"
                // becomes "xl/worksheets/sheet2.xml", while an absolute
                // "/xl/worksheets/sheet2.xml" only loses its leading slash.
                target = target.TrimStart('/');
                if (target.StartsWith("xl/", StringComparison.OrdinalIgnoreCase))
                    return target;
                return "xl/" + target;
            }
            catch
            {
                return "xl/worksheets/sheet1.xml";
            }
        }

        private static List<string> ReadSharedStrings(ZipArchive archive)
        {
            var result = new List<string>();
            ZipArchiveEntry entry = archive.GetEntry("xl/sharedStrings.xml");
            if (entry == null) return result;

            XDocument doc;
            using (Stream s = entry.Open())
                doc = XDocument.Load(s);

            // The list position of each si element is the index that string cells store.
            foreach (XElement si in doc.Root.Elements(Main + "si"))
            {
                // Uma célula de texto pode ter runs (formatação parcial) — juntam-se todos os <t>.
                string text = string.Concat(si.Descendants(Main + "t").Select(t => t.Value));
                result.Add(text);
            }
            return result;
        }

        private static List<Dictionary<string, string>> ParseSheet(ZipArchiveEntry sheetEntry, List<string> sharedStrings)
        {
            XDocument doc;
            using (Stream s = sheetEntry.Open())
                doc = XDocument.Load(s);

            List<XElement> rows = doc.Root.Element(Main + "sheetData")
                .Elements(Main + "row").ToList();

            var result = new List<Dictionary<string, string>>();
            // A sheet with no rows gives an empty list rather than an error.
            if (rows.Count == 0) return result;

            // Primeira linha = cabeçalhos. Indexados pela coluna do Excel.
            Dictionary<int, string> headerCells = ParseRow(rows[0], sharedStrings);
            // The header is the first row element stored in the sheet, whatever its row number,
            // because the row's r attribute is never read.
            var headers = new Dictionary<int, string>();
            foreach (var kv in headerCells)
            {
                string h = (kv.Value ?? string.Empty).Trim();
                if (h.Length > 0) headers[kv.Key] = h;
            }
            if (headers.Count == 0)
                throw new ExcelReaderException("A primeira linha da folha está vazia; era esperada uma linha de cabeçalhos.");

            for (int i = 1; i < rows.Count; i++)
            {
                Dictionary<int, string> cells = ParseRow(rows[i], sharedStrings);
                if (cells.Count == 0) continue;
                var record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in headers)
                {
                    string value;
                    // Cells missing from a sparse row give an empty string for their column.
                    record[h.Value] = cells.TryGetValue(h.Key, out value) ? value : string.Empty;
                }
                // Linhas totalmente vazias (possíveis linhas residuais no fim da folha) ficam de fora.
                if (record.Values.Any(v => !string.IsNullOrWhiteSpace(v)))
                    result.Add(record);
            }
            return result;
        }

        private static Dictionary<int, string> ParseRow(XElement rowElement, List<string> sharedStrings)
        {
            var cells = new Dictionary<int, string>();
            foreach (XElement cell in rowElement.Elements(Main + "c"))
            {
                string reference = (string)cell.Attribute("r"); // ex.: "B12"
                // Without an r attribute the column is taken as the number of cells stored so far,
                // so the third such cell in a row lands in column 2.
                int columnIndex = reference != null ? ColumnIndexFromReference(reference) : cells.Count;
                string type = (string)cell.Attribute("t");
                XElement valueElement = cell.Element(Main + "v");
                string value;

                if (type == "s")
                {
                    int idx;
                    // A non-numeric or out-of-range shared-string index gives an empty cell
                    // instead of an exception.
                    value = valueElement != null && int.TryParse(valueElement.Value, out idx) && idx >= 0 && idx < sharedStrings.Count
                        ? sharedStrings[idx]
                        : string.Empty;
                }
                else if (type == "inlineStr")
                {
                    XElement inline = cell.Element(Main + "is");
                    value = inline != null ? string.Concat(inline.Descendants(Main + "t").Select(t => t.Value)) : string.Empty;
                }
                else
                {
                    // Numbers, booleans and cached formula results come back as the raw v text, so
                    // a date cell yields its stored serial number rather than formatted text.
                    value = valueElement != null ? valueElement.Value : string.Empty;
                }

                // If two cells share a column reference, the later one wins.
                cells[columnIndex] = value;
            }
            return cells;
        }

        /// <summary>Converte a referência da coluna (A, B, ..., AA, AB...) no índice da coluna, a partir de zero.</summary>
        private static int ColumnIndexFromReference(string cellReference)
        {
            // Letters are read as base-26 digits from 1 to 26 until the first non-letter: "AB12"
            // gives 1, then 1*26+2 = 28, and 28-1 = 27. A reference that starts with a digit gives
            // -1.
            int index = 0;
            foreach (char c in cellReference)
            {
                if (c >= 'A' && c <= 'Z')
                    index = index * 26 + (c - 'A' + 1);
                else if (c >= 'a' && c <= 'z')
                    index = index * 26 + (c - 'a' + 1);
                else
                    break;
            }
            return index - 1;
        }
    }
}
