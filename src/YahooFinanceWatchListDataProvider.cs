/*
 * Builds a cache key and a Yahoo query URL from the first key, then reads a downloaded XML
 * response into a name-to-value dictionary. GetDataFromFile opens the file and GetValues walks its
 * nodes, handing each element's text to AddValue. AddValue converts the text by the type that
 * ColumnTypes lists for that name and drops unlisted names. GetDataFromFile then adds derived
 * entries: ChangeInPercent, the aliases from ColumnSynonyms and LastTradeDateTime. Both static
 * tables are filled once by the static constructor and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
namespace RenlaLix {
    public class YahooFinanceWatchListDataProvider : RenlaLix.IDataProvider2 {
        /// <summary>
        /// Case-insensitive map from element name to the conversion AddValue applies; elements
        /// whose names are missing here are never stored in values.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> ColumnTypes;
        /// <summary>
        /// Maps a source key to an alias key, so a parsed DaysHigh is also available as High.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> ColumnSynonyms;
        public YahooFinanceWatchListDataProvider() {
        }
        public void Initialize(IDictionary<string, object> settings) {
        }
        /// <summary>
        /// Only the first key is used, e.g. ["MSFT"] gives "MSFT.xml"; a null or empty list gives
        /// null.
        /// </summary>
        public string GetDataKey(IList<string> keys) {
            if ((keys == null) || (keys.Count == 0)) {
                return null;
            } else {
                return keys[0] + ".xml";
            }
        }
        /// <summary>
        /// keys[0] is inserted as is into the quoted symbol list of the query; the other keys are
        /// ignored.
        /// </summary>
        public string GetDataUrl(IList<string> keys) {
            if ((keys == null) || (keys.Count == 0)) {
                return null;
            } else {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://query.yahooapis.com/v1/public/yql?q=select%20*%20from%20yahoo.finance.quoteslist%20where%20symbol%20in%20(%22{0}%22)&env=store%3A%2F%2Fdatatables.org%2Falltableswithkeys", keys[0]);
            }
        }
        /// <summary>
        /// Returns 0 on success and -1 for missing arguments or any of the caught file, URI or XML
        /// errors. Because GetValues writes as it reads, values may already hold some entries when
        /// an XmlException stops the parse.
        /// </summary>
        public int GetDataFromFile(IList<string> keys, IDictionary<string, object> values, string fileName) {
            if ((keys == null) || (keys.Count == 0)) {
                return -1;
            } else if (values == null) {
                return -1;
            } else if (string.IsNullOrEmpty(fileName)) {
                return -1;
            } else {
                try {
                    XmlTextReader reader;
                    reader = new XmlTextReader(fileName);
                    // With no resolver, the reader does not fetch external DTDs or entities that
                    // the file refers to.
                    reader.XmlResolver = null;
                    try {
                        YahooFinanceWatchListDataProvider.GetValues(reader, values);
                    } finally {
                        if ((reader != null)) {
                            reader.Close();
                        }
                    }
                    if ((values.Count > 0)) {
                        IEnumerator<string> enumerator;
                        // ChangeInPercent is a fraction of the previous price: Last 105 and Change
                        // 5 give a previous price of 100 and 0.05. A zero previous price is
                        // skipped, which avoids an infinite or NaN result.
                        if (values.ContainsKey("LastTradePriceOnly") && values.ContainsKey("Change") && (values["LastTradePriceOnly"] is double) && (values["Change"] is double)) {
                            double previousPrice;
                            previousPrice = (double)values["LastTradePriceOnly"] - (double)values["Change"];
                            if ((previousPrice != 0)) {
                                values["ChangeInPercent"] = (double)values["Change"] / previousPrice;
                            }
                        }
                        // Aliases are copied after ChangeInPercent is computed, so the
                        // PercentChange alias is filled from the computed value.
                        enumerator = YahooFinanceWatchListDataProvider.ColumnSynonyms.Keys.GetEnumerator();
                        try {
                            while (enumerator.MoveNext()) {
                                string syn;
                                syn = enumerator.Current;
                                if (values.ContainsKey(syn)) {
                                    values[YahooFinanceWatchListDataProvider.ColumnSynonyms[syn]] = values[syn];
                                }
                            }
                        } finally {
                            enumerator.Dispose();
                        }
                        // Adds the trade time of day to the trade date. A date at midnight plus a
                        // parsed 4:00PM gives that date at 16:00.
                        if (values.ContainsKey("LastTradeDate") && values.ContainsKey("LastTradeTime")) {
                            if ((values["LastTradeDate"] is DateTime)) {
                                if ((values["LastTradeTime"] is DateTime)) {
                                    values["LastTradeDateTime"] = ((DateTime)values["LastTradeDate"]).Add(((DateTime)values["LastTradeTime"]).TimeOfDay);
                                } else if ((values["LastTradeTime"] is TimeSpan)) {
                                    values["LastTradeDateTime"] = ((DateTime)values["LastTradeDate"]).Add((TimeSpan)values["LastTradeTime"]);
                                }
                            }
                        }
                    }
                    return 0;
                } catch (FileNotFoundException ex) {
                    return -1;
                } catch (DirectoryNotFoundException ex) {
                    return -1;
                } catch (UriFormatException ex) {
                    return -1;
                } catch (InvalidOperationException ex) {
                    return -1;
                } catch (NotSupportedException ex) {
                    return -1;
                } catch (XmlException ex) {
                    return -1;
                }
            }
        }
        /// <summary>
        /// Keeps the name of the most recent element so the next text node is stored under it. For
        /// an empty element, AddValue is called with a null value. A repeated element name
        /// overwrites the earlier value, so only the last occurrence survives.
        /// </summary>
        private static void GetValues(XmlTextReader reader, IDictionary<string, object> values) {
            string name;
            name = null;
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        name = reader.Name;
                        if (reader.IsEmptyElement) {
                            YahooFinanceWatchListDataProvider.AddValue(values, name, null);
                        }
                        break;
                    case XmlNodeType.Text:
                        YahooFinanceWatchListDataProvider.AddValue(values, name, reader.Value);
                        break;
                }
            }
        }
        /// <summary>
        /// Any listed conversion error stores null under the name, so the key still exists even
        /// though the value is missing.
        /// </summary>
        private static void AddValue(IDictionary<string, object> values, string name, string value) {
            object newValue;
            string columnType;
            newValue = null;
            columnType = null;
            try {
                // Lookup is case-insensitive through the table's comparer; unknown names fall
                // through and nothing is written.
                if (YahooFinanceWatchListDataProvider.ColumnTypes.TryGetValue(name, out columnType)) {
                    if ((value != null)) {
                        switch (columnType) {
                            case "String":
                                newValue = value;
                                break;
                            case "Integer":
                                newValue = System.Xml.XmlConvert.ToInt32(value);
                                break;
                            case "Double":
                                newValue = System.Xml.XmlConvert.ToDouble(value);
                                break;
                            case "Percent":
                                // Strips the percent sign before scaling, so "2.5%" becomes 0.025.
                                newValue = System.Xml.XmlConvert.ToDouble(value.Replace("%", "")) / 100;
                                break;
                            case "DateTime":
                                // The text must match the exact pattern; single-digit month and
                                // day are accepted, and a trailing time makes it fail.
                                newValue = System.Xml.XmlConvert.ToDateTime(value, "M/d/yyyy");
                                break;
                            case "DateTimeSQL":
                                newValue = System.Xml.XmlConvert.ToDateTime(value, "yyyy-MM-dd");
                                break;
                            case "TimeSpan":
                                // Parses a 12-hour time such as "4:00PM" and keeps only its time
                                // of day on DateTime.MinValue's date. The result is therefore a
                                // DateTime, which the DateTime branch in GetDataFromFile uses.
                                newValue = DateTime.MinValue.Date.Add(System.Xml.XmlConvert.ToDateTime(value, "h:mmtt").TimeOfDay);
                                break;
                            default:
                                newValue = value;
                                break;
                        }
                    } else if (columnType == "String") {
                        newValue = String.Empty;
                    } else {
                        newValue = null;
                    }
                    values[name] = newValue;
                }
            } catch (NullReferenceException ex) {
                values[name] = null;
            } catch (ArgumentNullException ex) {
                values[name] = null;
            } catch (FormatException ex) {
                values[name] = null;
            } catch (OverflowException ex) {
                values[name] = null;
            }
        }
        /// <summary>
        /// Runs before the first use of the class. Both tables use OrdinalIgnoreCase, so "symbol"
        /// and "Symbol" resolve to the same entry.
        /// </summary>
        static YahooFinanceWatchListDataProvider() {
            YahooFinanceWatchListDataProvider.ColumnTypes = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) {
                        {"Symbol", "String"},
                        {"Volume", "Integer"},
                        {"Change", "Double"},
                        {"DaysHigh", "Double"},
                        {"DaysLow", "Double"},
                        {"LastTradePriceOnly", "Double"},
                        {"Open", "Double"},
                        {"LastTradeDate", "DateTime"},
                        {"LastTradeTime", "TimeSpan"}};
            YahooFinanceWatchListDataProvider.ColumnSynonyms = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) {
                        {"DaysHigh", "High"},
                        {"DaysLow", "Low"},
                        {"LastTradePriceOnly", "Last"},
                        {"ChangeInPercent", "PercentChange"}};
        }
    }
    /// <summary>
    /// COM-imported interface marked for type equivalence by its GUID; it declares the key, URL and
    /// file-parsing contract that YahooFinanceWatchListDataProvider implements.
    /// </summary>
    [System.Runtime.InteropServices.ComImport(), System.Runtime.InteropServices.TypeIdentifier(), System.Runtime.InteropServices.Guid("58451B0E-10A7-44E4-B91A-A06E42A95575")]
    public interface IDataProvider {
        string GetDataKey(IList<string> keys);
        int GetDataFromFile(IList<string> keys, IDictionary<string, object> values, string fileName);
        string GetDataUrl(IList<string> keys);
    }
    /// <summary>
    /// Extends IDataProvider with Initialize, which this provider implements as an empty method
    /// that ignores its settings.
    /// </summary>
    [System.Runtime.InteropServices.ComImport(), System.Runtime.InteropServices.TypeIdentifier(), System.Runtime.InteropServices.Guid("58451B0E-10A7-44E4-B91A-A06E42A95578")]
    public interface IDataProvider2 : RenlaLix.IDataProvider {
        void Initialize(IDictionary<string, object> settings);
    }
}
