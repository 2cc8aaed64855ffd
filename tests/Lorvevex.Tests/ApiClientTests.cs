/*
 * Calls VendusApiClient and LorvevexApiClient directly, with no forms. One side covers paging,
 * search and stock updates; the other covers refused sessions, an unreachable server, numbering
 * per store and an entry sent twice. Calls block on Result or Wait, so faults arrive wrapped and
 * Fails unwraps them.
 */
using System;
using System.Linq;
using Lorvevex.Api;
using Lorvevex.Stock;
using Xunit;

namespace Lorvevex.Tests
{
    /// <summary>VendusApiClient and LorvevexApiClient against the stand-in servers.</summary>
    public class ApiClientTests
    {
        /// <summary>
        /// Blocking on a task wraps its fault in an AggregateException. This unwraps it, requires
        /// the inner exception to be exactly T and not a subclass, and returns it so the caller can
        /// check its message.
        /// </summary>
        private static T Fails<T>(Func<System.Threading.Tasks.Task> call) where T : Exception
        {
            var ex = Assert.Throws<AggregateException>(() => call().Wait());
            return Assert.IsType<T>(ex.InnerException);
        }

        [Fact]
        public void Vendus_pages_through_every_product_and_store_and_searches()
        {
            Ui.Reset();
            var client = new VendusApiClient(Ui.ApiKey, Ui.VendusUrl);
            // The replacement serves five records a page, so the client follows three pages.
            Assert.Equal(12, client.GetProductsAsync(null).Result.Select(p => p.Id).Distinct().Count());
            Assert.Equal(new[] { "Loja Principal", "Loja Baixa", "Armazém Matola" }, client.GetStoresAsync().Result.Select(s => s.Title));
            // A text search returns both matching references in the server's order, while a
            // barcode search must match exactly one product.
            Assert.Equal(new[] { "AH-52", "AH-10" }, client.GetProductsAsync("ARROZ").Result.Select(p => p.Reference));
            Assert.Equal("FM-25", client.GetProductsAsync("5601234000042").Result.Single().Reference);
            Assert.True(client.TestConnectionAsync().Result);
            Assert.Equal("MT", client.GetAccountAsync().Result.CurrencySymbol);
        }

        [Fact]
        public void Vendus_stock_update_adds_to_the_store_and_answers_the_new_totals()
        {
            Ui.Reset();
            var client = new VendusApiClient(Ui.ApiKey, Ui.VendusUrl);
            VendusProduct before = client.GetProductsAsync("SB-03").Result.Single();
            // This adds 7 to store 13. The answer's Total must equal the product's earlier overall
            // stock plus 7, and store 13's own line must also rise by 7, so both figures come back
            // already updated.
            VendusStockUpdateResult result = client.UpdateStockAsync(before.Id, 13, 7, "add", "teste").Result;
            Assert.Equal(before.Stock + 7, result.Total);
            Assert.Equal(before.StockByStore.Single(s => s.StoreId == 13).Quantity + 7, result.Stores.Single(s => s.StoreId == 13).Quantity);

            // Errors surface as VendusApiException with the server's text followed by its code in
            // parentheses; a missing product and a missing store give different codes.
            Assert.Equal("Product not found. (P404)", Fails<VendusApiException>(() => client.UpdateStockAsync(999, 13, 1, "add", null)).Message);
            Assert.Equal("Store not found. (S404)", Fails<VendusApiException>(() => client.UpdateStockAsync(before.Id, 99, 1, "add", null)).Message);
        }

        [Fact]
        public void Vendus_refuses_a_wrong_key_with_its_error_message()
        {
            Ui.Reset();
            var client = new VendusApiClient("wrong", Ui.VendusUrl);
            Assert.Equal("Invalid API key. (A001)", Fails<VendusApiException>(() => client.TestConnectionAsync()).Message);
            Assert.Equal("Invalid API key. (A001)", Fails<VendusApiException>(() => client.GetProductsAsync(null)).Message);
        }

        [Fact]
        public void Lorvevex_refuses_sign_in_and_licence_and_an_unreachable_server_says_so()
        {
            Ui.Reset();
            var refused = Fails<LorvevexApiException>(() => LorvevexApiClient.LoginAsync(Ui.LorvevexUrl, "u", "p", "pc"));
            Assert.Contains("início de sessão", refused.Message);
            // Any token other than a signed-in one is refused for the licence call, and a null
            // token gets the session message.
            Fails<LorvevexApiException>(() => new LorvevexApiClient("t", Ui.LorvevexUrl).GetLicencaStatusAsync());
            Assert.Equal("Sessão inválida ou expirada.", Fails<LorvevexApiException>(() => new LorvevexApiClient(null, Ui.LorvevexUrl).ClaimNumeroAsync(11, "x")).Message);

            // Nothing is expected to listen at this loopback port, so the connection failure
            // itself must come back as a LorvevexApiException with a readable message.
            var down = Fails<LorvevexApiException>(() => LorvevexApiClient.LoginAsync("http://127.0.0.1:9/lorvevex/api/", "u", "p", "pc"));
            Assert.StartsWith("Não foi possível ligar ao servidor Lorvevex", down.Message);
        }

        [Fact]
        public void Lorvevex_numbers_each_store_in_turn_and_keeps_an_entry_sent_twice_once()
        {
            Ui.Reset();
            var client = new LorvevexApiClient("test-token", Ui.LorvevexUrl);
            // Numbers are counted per first argument: two claims for 901 are consecutive, and the
            // first claim for 902 is 1 whatever 901 has reached.
            int first = client.ClaimNumeroAsync(901, "A").Result.DocumentNumber;
            ClaimNumeroResult next = client.ClaimNumeroAsync(901, "A").Result;
            Assert.Equal(first + 1, next.DocumentNumber);
            Assert.Equal(DateTime.Now.Year, next.DocumentYear);
            Assert.Equal(1, client.ClaimNumeroAsync(902, "B").Result.DocumentNumber);

            StockBatch batch = Batches.Make(11, "Loja Principal", 3, Batches.Line("AH-52", 2.5m, 450), Batches.Line("XX-1", 1, null, success: false));
            // The same batch is posted twice, and Single on its Id would throw if the server kept
            // two copies.
            client.PostEntradaAsync(batch).Wait();
            client.PostEntradaAsync(batch).Wait();
            StockBatch back = client.GetEntradasAsync().Result.Single(b => b.Id == batch.Id);
            Assert.Equal(3, back.DocumentNumber);
            // The round trip keeps a null cost as null, the failed line's Success flag and a
            // fractional quantity of 2.5.
            Assert.Equal(new decimal?[] { 450, null }, back.Lines.Select(l => l.Cost));
            Assert.Equal(new[] { true, false }, back.Lines.Select(l => l.Success));
            Assert.Equal(2.5m, back.Lines[0].Quantity);
        }
    }
}
