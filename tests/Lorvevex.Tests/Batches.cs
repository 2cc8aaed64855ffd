/*
 * Builds StockBatch and StockBatchLine values shaped like saved import entries, so tests can seed
 * a local history or post one to a server without running an import.
 */
using System;
using System.Collections.Generic;
using Lorvevex.Stock;

namespace Lorvevex.Tests
{
    /// <summary>Entries as the import saves them, for the tests that start from a stored history.</summary>
    internal static class Batches
    {
        /// <summary>
        /// number is used as the document number, in the source file name and as minutes in the
        /// past. For example, 3 gives entrada3.csv, created three minutes ago, in the current year.
        /// </summary>
        public static StockBatch Make(int storeId, string storeName, int number, params StockBatchLine[] lines)
        {
            return new StockBatch
            {
                Id = Guid.NewGuid().ToString("N"),
                CreatedAt = DateTime.Now.AddMinutes(-number),
                StoreId = storeId,
                StoreName = storeName,
                SourceFileName = "entrada" + number + ".csv",
                OperationLabel = "Entrada de Stock",
                OperationType = "add",
                DocumentLabel = "Entrada",
                DocumentNumber = number,
                DocumentYear = DateTime.Now.Year,
                Lines = new List<StockBatchLine>(lines)
            };
        }

        /// <summary>
        /// A failed line has no product title, a not-found message and no new stock; a successful
        /// one reports its own quantity as the new stock. RowNumber is always 2.
        /// </summary>
        public static StockBatchLine Line(string reference, decimal quantity, decimal? cost, bool success = true)
        {
            return new StockBatchLine
            {
                RowNumber = 2,
                Reference = reference,
                RawTitle = "Artigo " + reference,
                ProductTitle = success ? "Produto " + reference : null,
                Quantity = quantity,
                Cost = cost,
                Success = success,
                ResultMessage = success ? string.Empty : "Produto não encontrado",
                NewStock = success ? quantity : (decimal?)null
            };
        }
    }
}
