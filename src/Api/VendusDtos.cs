/*
 * Maps Vendus JSON objects, already parsed into dictionaries, onto plain classes for the account,
 * stores, products, per-store stock and stock-update results. Each FromDict returns null for a
 * null dictionary and otherwise fills every field through the Json helpers with a fallback, trying
 * alternative key names for some store fields. Product and stock-update results also walk a nested
 * array of per-store entries. They accept it only when it is a list and skip entries that aren't
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lorvevex.Api
{
    // Account information returned by the account/ endpoint
    public class VendusAccount
    {
        public int Id;
        public string Company;
        public string FiscalId;
        public string Address;
        public string PostalCode;
        public string City;
        public string Country;
        public string Url;
        public string CurrencySymbol;

        /// <summary>
        /// The currency symbol is read from the nested locale.currency.symbol path; if either
        /// object is missing, the euro sign is kept.
        /// </summary>
        public static VendusAccount FromDict(Dictionary<string, object> d)
        {
            if (d == null) return null;
            var locale = Json.GetObj(d, "locale");
            string currency = "€";
            if (locale != null)
            {
                var cur = Json.GetObj(locale, "currency");
                if (cur != null)
                {
                    currency = Json.GetS(cur, "symbol", "€");
                }
            }
            return new VendusAccount
            {
                Id = Json.GetInt(d, "id", 0),
                Company = Json.GetS(d, "company", ""),
                FiscalId = Json.GetS(d, "fiscal_id", ""),
                Address = Json.GetS(d, "address", ""),
                PostalCode = Json.GetS(d, "postal_code", ""),
                City = Json.GetS(d, "city", ""),
                Country = Json.GetS(d, "country", ""),
                Url = Json.GetS(d, "url", ""),
                CurrencySymbol = currency
            };
        }
    }

    // A store (branch)
    public class VendusStore
    {
        public int Id;
        public string Title;
        public string Address;
        public string Phone;
        public string FiscalId;

        public static VendusStore FromDict(Dictionary<string, object> d)
        {
            if (d == null) return null;
            // Alternative keys are tried in order: title, then name, then "Loja"; phone, then
            // mobile; fiscal_id, then nuit. The inner Json.GetS runs every time because it is an
            // argument, even when the first key exists.
            return new VendusStore
            {
                Id = Json.GetInt(d, "id", 0),
                Title = Json.GetS(d, "title", Json.GetS(d, "name", "Loja")),
                Address = Json.GetS(d, "address", ""),
                Phone = Json.GetS(d, "phone", Json.GetS(d, "mobile", "")),
                FiscalId = Json.GetS(d, "fiscal_id", Json.GetS(d, "nuit", ""))
            };
        }

        /// <summary>
        /// Returns the title, so a store shows by name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }

    // Stock quantity of a product in a specific store
    public class VendusProductStock
    {
        public int StoreId;
        public string StoreName;
        public decimal Quantity;

        /// <summary>
        /// The store name is null-coalesced before Trim so a null from GetS can't throw; the
        /// quantity comes from the "qty" key.
        /// </summary>
        public static VendusProductStock FromDict(Dictionary<string, object> d)
        {
            if (d == null) return null;
            return new VendusProductStock
            {
                StoreId = Json.GetInt(d, "store_id", 0),
                StoreName = (Json.GetS(d, "store", "") ?? string.Empty).Trim(),
                Quantity = Json.GetDec(d, "qty", 0m)
            };
        }
    }

    // Product as returned by the products/ endpoint
    public class VendusProduct
    {
        public int Id;
        public string Reference;
        public string Barcode;
        public string SupplierCode;
        public string Title;
        public string Description;
        public decimal SupplyPrice;
        public decimal GrossPrice;
        public decimal PriceWithoutTax;
        public decimal Stock;
        public decimal StockAlert;
        public string TaxId;
        public string TypeId;
        public string Status;
        /// <summary>
        /// Starts as an empty list, so FromDict can append per-store entries directly and products
        /// without stock_store still have a non-null list.
        /// </summary>
        public List<VendusProductStock> StockByStore = new List<VendusProductStock>();

        /// <summary>
        /// True only for a status of "on" in any letter case; an empty or other status counts as
        /// inactive.
        /// </summary>
        public bool IsActive
        {
            get { return string.Equals(Status, "on", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Example: entries ("Centro", 3.456) and (id 7, no name, 2) give "Centro (3.46); Loja 7
        /// (2)", with up to two decimals and no trailing zeros. Null entries are skipped.
        /// </summary>
        public string StoresSummary
        {
            get
            {
                if (StockByStore == null || StockByStore.Count == 0)
                    return string.Empty;
                var parts = new List<string>();
                foreach (var s in StockByStore)
                {
                    if (s == null) continue;
                    string storeName = string.IsNullOrEmpty(s.StoreName) ? ("Loja " + s.StoreId) : s.StoreName;
                    parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.##})", storeName, s.Quantity));
                }
                return string.Join("; ", parts.ToArray());
            }
        }

        public static VendusProduct FromDict(Dictionary<string, object> d)
        {
            if (d == null) return null;
            var p = new VendusProduct
            {
                Id = Json.GetInt(d, "id", 0),
                Reference = Json.GetS(d, "reference", ""),
                Barcode = Json.GetS(d, "barcode", ""),
                SupplierCode = Json.GetS(d, "supplier_code", ""),
                Title = Json.GetS(d, "title", ""),
                Description = Json.GetS(d, "description", ""),
                SupplyPrice = Json.GetDec(d, "supply_price", 0m),
                GrossPrice = Json.GetDec(d, "gross_price", 0m),
                PriceWithoutTax = Json.GetDec(d, "price_without_tax", 0m),
                Stock = Json.GetDec(d, "stock", 0m),
                StockAlert = Json.GetDec(d, "stock_alert", 0m),
                TaxId = Json.GetS(d, "tax_id", ""),
                TypeId = Json.GetS(d, "type_id", ""),
                Status = Json.GetS(d, "status", "")
            };
            object rawStocks;
            if (d.TryGetValue("stock_store", out rawStocks))
            {
                var list = rawStocks as System.Collections.IEnumerable;
                // A string or a dictionary is also IEnumerable, so both are excluded and only a
                // JSON array of stock entries is accepted.
                if (list != null && !(rawStocks is string) && !(rawStocks is System.Collections.IDictionary))
                {
                    foreach (var item in list)
                    {
                        var map = item as Dictionary<string, object>;
                        if (map != null)
                        {
                            p.StockByStore.Add(VendusProductStock.FromDict(map));
                        }
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Shows "reference - title" when a reference exists, otherwise just the title.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Reference))
                return string.Format("{0} - {1}", Reference, Title);
            return Title;
        }
    }

    // Result of a stock adjustment
    public class VendusStockUpdateResult
    {
        public decimal Total;
        public List<VendusProductStock> Stores = new List<VendusProductStock>();

        /// <summary>
        /// Per-store entries here read the quantity from "stock" rather than "qty", and StoreName
        /// is left null. Total takes 0 as its fallback.
        /// </summary>
        public static VendusStockUpdateResult FromDict(Dictionary<string, object> d)
        {
            if (d == null) return null;
            var r = new VendusStockUpdateResult
            {
                Total = Json.GetDec(d, "total", 0m)
            };
            object rawStores;
            if (d.TryGetValue("stores", out rawStores))
            {
                var list = rawStores as System.Collections.IEnumerable;
                // The same string and dictionary exclusion as in VendusProduct.FromDict keeps only
                // a JSON array of store entries.
                if (list != null && !(rawStores is string) && !(rawStores is System.Collections.IDictionary))
                {
                    foreach (var item in list)
                    {
                        var map = item as Dictionary<string, object>;
                        if (map != null)
                        {
                            r.Stores.Add(new VendusProductStock
                            {
                                StoreId = Json.GetInt(map, "store_id", 0),
                                Quantity = Json.GetDec(map, "stock", 0m)
                            });
                        }
                    }
                }
            }
            return r;
        }
    }
}
