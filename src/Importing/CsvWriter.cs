using System.IO;
using System.Text;

namespace Lorvevex.Importing
{
    public static class CsvWriter
    {
        /// <summary>Gera o ficheiro-modelo (sample CSV) de importação, em UTF-8 com separador ponto e vírgula.</summary>
        public static void WriteEntradaSample(string path)
        {
            var sb = new StringBuilder();
            // Semicolon-separated headers that CsvReader picks up by delimiter detection. The file
            // is written as UTF-8 without a BOM.
            sb.Append("Referencia;Quantidade;Loja").Append("\r\n");
            sb.Append("AH-52;10;Loja Principal").Append("\r\n");

            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
