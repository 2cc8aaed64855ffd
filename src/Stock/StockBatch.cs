/*
 * Holds the model of a stock import batch and its per-line results, and persists the full list of
 * batches as AES-encrypted JSON in one file under the user's application data folder.
 * StockBatchStore changes data by reading the whole list, modifying it in memory and rewriting the
 * whole file through WriteAll. StockBatchCrypto supplies the byte format for both that file and
 * exported files. A plaintext JSON file in the same folder is still read while no encrypted file
 * exists, and it is deleted after the first successful encrypted write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace Lorvevex.Stock
{
    /// <summary>Uma linha de um lote de stock.</summary>
    public class StockBatchLine
    {
        public int RowNumber { get; set; }
        public string Reference { get; set; }
        public string Barcode { get; set; }
        /// <summary>Título original lido do ficheiro.</summary>
        public string RawTitle { get; set; }
        /// <summary>Observação lida do ficheiro.</summary>
        public string ObsFromSheet { get; set; }
        /// <summary>Título do produto; tem prioridade sobre o título original na apresentação.</summary>
        public string ProductTitle { get; set; }
        public decimal Quantity { get; set; }
        public decimal? Cost { get; set; }
        public bool Success { get; set; }
        public string ResultMessage { get; set; }
        public decimal? NewStock { get; set; }

        /// <summary>
        /// Marked ScriptIgnore, so it is computed on each read and never stored; a non-empty
        /// ProductTitle wins, then RawTitle, then an empty string.
        /// </summary>
        [ScriptIgnore]
        public string DisplayTitle => !string.IsNullOrEmpty(ProductTitle) ? ProductTitle : (RawTitle ?? string.Empty);
    }

    /// <summary>Registo de uma importação de stock.</summary>
    public class StockBatch
    {
        /// <summary>
        /// Identity used by MarkPrinted and MergeFrom; batches with a null or empty Id are never
        /// merged in.
        /// </summary>
        public string Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public string SourceFileName { get; set; }

        public string OperationLabel { get; set; }
        public string OperationType { get; set; }

        public string DocumentLabel { get; set; }
        public int DocumentNumber { get; set; }
        public int DocumentYear { get; set; }
        public int PrintCount { get; set; }

        public List<StockBatchLine> Lines { get; set; }

        public StockBatch()
        {
            // The serializer builds objects through this constructor, so a batch whose JSON omits
            // Lines still has an empty list and the counts below work.
            Lines = new List<StockBatchLine>();
        }

        // Campos derivados — ScriptIgnore evita que sejam gravados no ficheiro.
        [ScriptIgnore]
        public int SuccessCount => Lines.Count(l => l.Success);

        [ScriptIgnore]
        public int FailureCount => Lines.Count(l => !l.Success);

        /// <summary>
        /// Only successful lines count: a batch with a successful line of 10 and a failed line of 5
        /// totals 10.
        /// </summary>
        [ScriptIgnore]
        public decimal TotalQuantity => Lines.Where(l => l.Success).Sum(l => l.Quantity);
    }

    /// <summary>
    /// Guarda e le os lotes de stock num ficheiro encriptado (AES-256) na pasta de dados do utilizador.
    /// Para que a informação nao fique visivel diretamente como texto num editor de notas.
    /// </summary>
    public static class StockBatchStore
    {
        private static readonly string FolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lorvevex");
        private static readonly string FilePath = Path.Combine(FolderPath, "stock_batches.dat");

        private static readonly string LegacyPlaintextFilePath = Path.Combine(FolderPath, "stock_batches.json");

        public static List<StockBatch> LoadAll()
        {
            // Newest first for display; read failures give an empty list here.
            return ReadRaw(false).OrderByDescending(b => b.CreatedAt).ToList();
        }

        private static List<StockBatch> LoadAllUnsorted()
        {
            return ReadRaw(true);
        }

        private static List<StockBatch> ReadRaw(bool forWrite)
        {
            try
            {
                // When both files exist, the encrypted one is read and the plaintext one is
                // ignored.
                if (File.Exists(FilePath))
                {
                    string json = StockBatchCrypto.TryDecrypt(File.ReadAllBytes(FilePath));
                    // TryDecrypt signals failure with null; it becomes an exception here so it
                    // follows the same path as a read or parse failure.
                    if (json == null) throw new InvalidDataException("O histórico local não pôde ser lido.");
                    var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    return ser.Deserialize<List<StockBatch>>(json) ?? new List<StockBatch>();
                }
                else if (File.Exists(LegacyPlaintextFilePath))
                {
                    string json = File.ReadAllText(LegacyPlaintextFilePath);
                    var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    return ser.Deserialize<List<StockBatch>>(json) ?? new List<StockBatch>();
                }
            }
            catch when (!forWrite) { }
            // A read, decrypt or parse failure ends here with an empty list for display only. Add,
            // MarkPrinted, MergeFrom and ExportTo get the exception instead, so none of them
            // writes out a list that lost the stored batches.
            return new List<StockBatch>();
        }

        private static void WriteAll(List<StockBatch> all)
        {
            Directory.CreateDirectory(FolderPath);
            var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            string json = ser.Serialize(all);
            // The plaintext file is removed only after the encrypted write has succeeded. A failed
            // delete is ignored, since the encrypted file is read first anyway.
            File.WriteAllBytes(FilePath, StockBatchCrypto.Encrypt(json));
            try
            {
                if (File.Exists(LegacyPlaintextFilePath))
                    File.Delete(LegacyPlaintextFilePath);
            }
            catch { }
        }

        public static void Add(StockBatch batch)
        {
            var all = LoadAllUnsorted();
            all.Add(batch);
            WriteAll(all);
        }

        public static void MarkPrinted(string batchId)
        {
            var all = LoadAllUnsorted();
            var b = all.FirstOrDefault(x => x.Id == batchId);
            if (b == null) return;
            b.PrintCount++;
            WriteAll(all);
        }

        public static void ExportTo(string path)
        {
            ExportListTo(path, LoadAllUnsorted());
        }

        public static void ExportListTo(string path, List<StockBatch> batches)
        {
            var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            // Exports use the same encrypted format as the store, so TryReadForeignFile can read
            // them, and a null list is written as an empty one.
            File.WriteAllBytes(path, StockBatchCrypto.Encrypt(ser.Serialize(batches ?? new List<StockBatch>())));
        }

        public static List<StockBatch> TryReadForeignFile(string path)
        {
            // Returns null for any failure, including an unreadable file or one in another format,
            // so callers can tell it apart from a valid empty list; a file holding JSON null also
            // gives null.
            try
            {
                string json = StockBatchCrypto.TryDecrypt(File.ReadAllBytes(path));
                if (json == null) return null;
                var ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                return ser.Deserialize<List<StockBatch>>(json);
            }
            catch { return null; }
        }

        public static int MergeFrom(List<StockBatch> foreign)
        {
            if (foreign == null || foreign.Count == 0) return 0;
            var all = LoadAllUnsorted();
            // Holds the Ids already stored plus those added in this call, so duplicates inside the
            // foreign list are taken once: store {A,B} merged with {B,C,C,one without Id} adds
            // only C and returns 1.
            var ids = new HashSet<string>(all.Where(b => b != null && b.Id != null).Select(b => b.Id));
            int added = 0;
            foreach (var b in foreign)
            {
                if (b == null || String.IsNullOrEmpty(b.Id)) continue;
                if (ids.Contains(b.Id)) continue;
                all.Add(b);
                ids.Add(b.Id);
                added++;
            }
            if (added > 0) WriteAll(all);
            return added;
        }
    }

    /// <summary>
    /// Encrypted layout: the four ASCII bytes of Magic, a 16-byte IV, then the AES ciphertext of
    /// the UTF-8 JSON, using the Aes defaults of CBC mode with PKCS7 padding.
    /// </summary>
    internal static class StockBatchCrypto
    {
        private const string KeyMaterial = "KEY_MATERIAL_PLACEHOLDER";

        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("VSB1");

        /// <summary>
        /// SHA-256 of the fixed key material always gives the same 32 bytes, an AES-256 key, so
        /// anything written by Encrypt decrypts with TryDecrypt under the same constant.
        /// </summary>
        private static byte[] DeriveKey()
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(KeyMaterial));
        }

        public static byte[] Encrypt(string plainJson)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainJson);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey();
                // A new random IV for each call is stored in clear after Magic, so the same JSON
                // encrypts to different bytes each time.
                aes.GenerateIV();
                using (var enc = aes.CreateEncryptor())
                using (var ms = new MemoryStream())
                {
                    ms.Write(Magic, 0, Magic.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, enc, CryptoStreamMode.Write))
                    {
                        cs.Write(plain, 0, plain.Length);
                        // FlushFinalBlock writes the padded last block before the stream is read;
                        // ToArray then works even though disposing the CryptoStream has closed ms.
                        cs.FlushFinalBlock();
                    }
                    return ms.ToArray();
                }
            }
        }

        public static string TryDecrypt(byte[] data)
        {
            try
            {
                // Anything shorter than the 20-byte header, or not starting with Magic, is
                // rejected as not this format.
                if (data == null || data.Length < Magic.Length + 16)
                    return null;
                for (int i = 0; i < Magic.Length; i++)
                {
                    if (data[i] != Magic[i])
                        return null;
                }
                byte[] iv = new byte[16];
                Array.Copy(data, Magic.Length, iv, 0, 16);
                int offset = Magic.Length + 16;
                int len = data.Length - offset;
                // A header with no ciphertext after it gives null.
                if (len <= 0)
                    return null;
                // Decryption failures, such as bad padding from a wrong key or corrupted data, are
                // caught below and give null.
                using (var aes = Aes.Create())
                {
                    aes.Key = DeriveKey();
                    aes.IV = iv;
                    using (var dec = aes.CreateDecryptor())
                    using (var ms = new MemoryStream(data, offset, len))
                    using (var cs = new CryptoStream(ms, dec, CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs, Encoding.UTF8))
                        return sr.ReadToEnd();
                }
            }
            catch { return null; }
        }
    }
}
