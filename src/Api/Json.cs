/*
 * Turns JSON text into the loose object graph of JavaScriptSerializer, where objects become
 * Dictionary<string, object> and arrays become object arrays, and reads typed values out of it.
 * Parse is the single entry point, and ParseList and ParseObject reshape its result. The Get
 * helpers each read one key and return a fallback instead of throwing when the dictionary, key or
 * value is missing or will not convert. AsArray is the shared test for what counts as a list.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Lorvevex.Api
{
    public static class Json
    {
        public static object Parse(string json)
        {
            // Null or empty text gives null before the serializer runs, so ParseList then returns
            // an empty list and ParseObject returns null.
            if (string.IsNullOrEmpty(json)) return null;
            // MaxJsonLength no máximo para aceitar respostas grandes.
            var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            return ser.DeserializeObject(json);
        }

        // String implementa IEnumerable; tratar uma string como lista daria uma lista de
        // caracteres. Dicionários também não contam como lista.
        private static System.Collections.IEnumerable AsArray(object value)
        {
            if (value == null) return null;
            if (value is string) return null;
            if (value is System.Collections.IDictionary) return null;
            return value as System.Collections.IEnumerable;
        }

        /// <summary>Lista resultante da desserialização. Aceita tanto array JSON quanto objeto simples.</summary>
        public static List<Dictionary<string, object>> ParseList(string json)
        {
            // The shape is chosen in order. A top-level array keeps its dictionary items and drops
            // anything else, and an object with an errors key gives an empty list. An object
            // wrapping an array gives that array's items, and any other object becomes a one-item
            // list; for example, {"data":[{"id":1}],"total":1} gives one dictionary with id 1.
            var list = new List<Dictionary<string, object>>();
            object obj = Parse(json);
            System.Collections.IEnumerable arr = AsArray(obj);
            if (arr != null)
            {
                foreach (var item in arr)
                {
                    var d = item as Dictionary<string, object>;
                    if (d != null) list.Add(d);
                }
                return list;
            }
            var single = obj as Dictionary<string, object>;
            if (single != null)
            {
                // Error replies are never returned as data rows; their text is read with
                // ParseObject and GetErrorMessage.
                if (single.ContainsKey("errors")) return list;

                foreach (var kvp in single)
                {
                    System.Collections.IEnumerable value = AsArray(kvp.Value);
                    if (value != null)
                    {
                        foreach (var item in value)
                        {
                            var d = item as Dictionary<string, object>;
                            if (d != null) list.Add(d);
                        }
                        // Only the first array-valued property is used, and it ends the search
                        // even when empty, so {"items":[]} gives an empty list rather than the
                        // wrapper object.
                        return list;
                    }
                }
                list.Add(single);
            }
            return list;
        }

        public static Dictionary<string, object> ParseObject(string json)
        {
            object obj = Parse(json);
            return obj as Dictionary<string, object>;
        }

        public static string GetS(Dictionary<string, object> d, string key, string fallback = "")
        {
            if (d == null || !d.ContainsKey(key) || d[key] == null) return fallback;
            // Non-string values are formatted with the invariant culture, so a number 1.5 comes
            // back as "1.5" whatever the system locale.
            return Convert.ToString(d[key], System.Globalization.CultureInfo.InvariantCulture);
        }

        public static decimal GetDec(Dictionary<string, object> d, string key, decimal fallback = 0m)
        {
            if (d == null || !d.ContainsKey(key) || d[key] == null) return fallback;
            try { return Convert.ToDecimal(d[key], System.Globalization.CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        public static int GetInt(Dictionary<string, object> d, string key, int fallback = 0)
        {
            if (d == null || !d.ContainsKey(key) || d[key] == null) return fallback;
            // Values that do not convert, such as text like "abc" or a number outside the int
            // range, give the fallback. A fractional number is rounded to even by Convert, so 2.5
            // gives 2.
            try { return Convert.ToInt32(d[key], System.Globalization.CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        public static DateTime? GetDate(Dictionary<string, object> d, string key)
        {
            string s = GetS(d, key);
            if (string.IsNullOrWhiteSpace(s)) return null;
            DateTime value;
            if (DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture,
                                  System.Globalization.DateTimeStyles.None, out value))
                return value;
            return null;
        }

        /// <summary>Junta as mensagens de um array "errors" devolvido pela API.</summary>
        public static string GetErrorMessage(Dictionary<string, object> d)
        {
            if (d == null) return null;
            object raw;
            // An errors value may be a list of objects, a list of plain values or a single value,
            // and each readable entry becomes one line of the result; for example,
            // [{"message":"Not found","code":"404"}] gives "Not found (404)".
            if (!d.TryGetValue("errors", out raw)) return null;

            var messages = new List<string>();
            System.Collections.IEnumerable arr = AsArray(raw);
            if (arr != null)
            {
                foreach (var item in arr)
                {
                    var err = item as Dictionary<string, object>;
                    if (err == null) { if (item != null) messages.Add(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture)); continue; }
                    string message = GetS(err, "message");
                    string code = GetS(err, "code");
                    // Entries with neither message nor description are dropped, even when they
                    // carry a code.
                    if (string.IsNullOrWhiteSpace(message)) message = GetS(err, "description");
                    if (!string.IsNullOrWhiteSpace(message))
                        messages.Add(string.IsNullOrWhiteSpace(code) ? message : string.Format("{0} ({1})", message, code));
                }
            }
            else if (raw != null)
            {
                messages.Add(Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture));
            }

            return messages.Count > 0 ? string.Join(Environment.NewLine, messages.ToArray()) : null;
        }

        public static Dictionary<string, object> GetObj(Dictionary<string, object> d, string key)
        {
            if (d == null || !d.ContainsKey(key)) return null;
            // Returns null when the value is not a JSON object, for example an array or a string.
            return d[key] as Dictionary<string, object>;
        }
    }
}
