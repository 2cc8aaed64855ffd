/*
 * Reads a delimited text file into one case-insensitive dictionary per data row, keyed by the
 * names in the header line. Every failure is reported as a CsvReaderException with a message for
 * the user. ReadFile loads the whole file as UTF-8, drops blank lines, chooses the delimiter from
 * the header with DetectDelimiter and splits every line with SplitLine. Lines are split one at a
 * time, so a quoted field cannot span lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lorvevex.Importing
{
    public class CsvReaderException : Exception
    {
        public CsvReaderException(string message) : base(message) { }
        public CsvReaderException(string message, Exception inner) : base(message, inner) { }
    }

    public static class CsvReader
    {
        /// <summary>
        /// Cada linha é devolvida como um dicionário "nome da coluna" -> valor, usando a primeira linha como cabeçalho.
        /// As chaves são as entradas originais do cabeçalho; a comparação é insensível a maiúsculas/minúsculas.
        /// </summary>
        public static List<Dictionary<string, string>> ReadFile(string path)
        {
            if (!File.Exists(path))
                throw new CsvReaderException("O ficheiro não foi encontrado: " + path);

            string[] allLines;
            try { allLines = File.ReadAllLines(path, Encoding.UTF8); }
            catch (IOException ex)
            {
                if (IsSharingViolation(ex))
                    throw new CsvReaderException("O ficheiro está a ser usado por outro programa (por exemplo, o Excel). Feche-o e tente novamente.", ex);
                throw new CsvReaderException("Não foi possível ler o ficheiro CSV: " + ex.Message, ex);
            }
            catch (Exception ex) { throw new CsvReaderException("Não foi possível ler o ficheiro CSV: " + ex.Message, ex); }

            // Blank lines are removed first, so the header is the first non-blank line, and blank
            // lines later in the file never become records.
            List<string> nonEmpty = allLines.Where(l => !String.IsNullOrWhiteSpace(l)).ToList();
            if (nonEmpty.Count == 0)
                throw new CsvReaderException("O ficheiro está vazio.");

            // The delimiter is chosen once from the header and used for all data lines.
            char delimiter = DetectDelimiter(nonEmpty[0]);
            List<string> headerCells = SplitLine(nonEmpty[0], delimiter);
            var headers = new Dictionary<int, string>(); // índice da coluna -> nome do cabeçalho
            for (int i = 0; i < headerCells.Count; i++)
            {
                string h = headerCells[i].Trim();
                // Columns with a blank header are left out of every record. Header names that
                // repeat, also in different case, share one key, so only one of their values
                // survives.
                if (h.Length > 0) headers[i] = h;
            }
            if (headers.Count == 0)
                throw new CsvReaderException("A primeira linha do ficheiro está vazia; era esperada uma linha de cabeçalhos.");

            var result = new List<Dictionary<string, string>>();
            for (int r = 1; r < nonEmpty.Count; r++)
            {
                List<string> cells = SplitLine(nonEmpty[r], delimiter);
                var record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Short rows are padded with empty strings, and cells past the last header are
                // ignored.
                foreach (var h in headers)
                    record[h.Value] = h.Key < cells.Count ? cells[h.Key].Trim() : string.Empty;
                // Linhas totalmente vazias (apenas delimitadores) ficam de fora.
                if (record.Values.Any(v => !String.IsNullOrWhiteSpace(v)))
                    result.Add(record);
            }
            return result;
        }

        private static bool IsSharingViolation(IOException ex)
        {
            // Matched on the exception's HResult against two fixed codes, not on its message text.
            return ex.HResult == unchecked((int)0x80070020) || ex.HResult == unchecked((int)0x80070021);
        }

        /// <summary>O Excel em Portugal guarda CSV com ponto e vírgula; em outras localizações é vírgula. Ficam os dois suportados.</summary>
        private static char DetectDelimiter(string headerLine)
        {
            int semicolons = headerLine.Count(c => c == ';');
            int commas = headerLine.Count(c => c == ',');
            // Ties go to the semicolon: "Referencia;Quantidade,Loja" has one of each and gives
            // ';', as does a header with neither character.
            return semicolons >= commas ? ';' : ',';
        }

        /// <summary>Divide uma linha respeitando aspas (um campo entre aspas pode conter o delimitador; aspas dentro do campo escrevem-se como "").</summary>
        private static List<string> SplitLine(string line, char delimiter)
        {
            var cells = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;

            // A quote outside quotes switches to quoted mode without being kept, even mid-field,
            // so a"b;c"d with ';' gives the single cell ab;cd.
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        // Inside quotes a doubled quote is one literal quote, and i skips the
                        // second so it does not end the field.
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            current.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else
                {
                    if (c == '"')
                    {
                        inQuotes = true;
                    }
                    else if (c == delimiter)
                    {
                        cells.Add(current.ToString());
                        current.Length = 0;
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
            }
            // The last cell is added after the loop, so n delimiters always give n+1 cells; an
            // unclosed quote makes the rest of the line one cell.
            cells.Add(current.ToString());
            return cells;
        }
    }
}
