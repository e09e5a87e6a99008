/*
 * Tests check the provider's cache-file name, its query URL and how it reads a cached quote file.
 * The Read helper builds a file shaped like the service's XML answer in a fresh temporary folder.
 * It then calls Initialize and GetDataFromFile in the host's order and deletes the folder
 * afterwards. The assertions cover typed values, renamed fields, derived percent change and
 * date-time, and the -1 result for bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenlaLix;
using Xunit;

public class YahooFinanceWatchListDataProviderTests {
    /// <summary>
    /// Only the first key, MSFT, shows up in the expected file name and URL.
    /// </summary>
    private static readonly string[] Keys = { "MSFT", "AAPL" };

    // Writes the quote's elements into a file shaped as the service answered and reads it as the host does.
    private static int Read(string quote, Dictionary<string, object> values) {
        // A random folder name gives each call its own folder, and the finally block removes it
        // with its contents.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        try {
            string file = Path.Combine(folder, "MSFT.xml");
            File.WriteAllText(file, "<query><results><quote symbol=\"MSFT\">" + quote + "</quote></results></query>");
            var provider = new YahooFinanceWatchListDataProvider();
            provider.Initialize(new Dictionary<string, object>());
            return provider.GetDataFromFile(Keys, values, file);
        } finally {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void CacheKeyIsFirstKeyPlusXml() {
        var provider = new YahooFinanceWatchListDataProvider();
        Assert.Equal("MSFT.xml", provider.GetDataKey(Keys));
        Assert.Null(provider.GetDataKey(null));
        Assert.Null(provider.GetDataKey(new string[0]));
    }

    [Fact]
    public void UrlQueriesFirstKey() {
        var provider = new YahooFinanceWatchListDataProvider();
        Assert.Equal("http://query.yahooapis.com/v1/public/yql?q=select%20*%20from%20yahoo.finance.quoteslist%20where%20symbol%20in%20(%22MSFT%22)&env=store%3A%2F%2Fdatatables.org%2Falltableswithkeys", provider.GetDataUrl(Keys));
        Assert.Null(provider.GetDataUrl(null));
        Assert.Null(provider.GetDataUrl(new string[0]));
    }

    [Fact]
    public void ReadsTypedValuesAliasesAndDerivedFields() {
        var values = new Dictionary<string, object>();
        // Change 5 against a last price of 105 gives a base of 100, so ChangeInPercent is 5 / 100
        // = 0.05. The date combined with 4:00pm gives 16:00.
        Assert.Equal(0, Read("<Symbol>MSFT</Symbol><LastTradePriceOnly>105</LastTradePriceOnly><Change>5</Change>"
            + "<DaysHigh>106.5</DaysHigh><DaysLow>99.25</DaysLow><Open>100.5</Open><Volume>22500000</Volume>"
            + "<LastTradeDate>12/11/2026</LastTradeDate><LastTradeTime>4:00pm</LastTradeTime>", values));
        Assert.Equal("MSFT", values["Symbol"]);
        Assert.Equal(22500000, values["Volume"]);
        Assert.Equal(100.5, values["Open"]);
        Assert.Equal(105.0, values["Last"]);
        Assert.Equal(106.5, values["High"]);
        Assert.Equal(99.25, values["Low"]);
        Assert.Equal(0.05, values["ChangeInPercent"]);
        Assert.Equal(0.05, values["PercentChange"]);
        Assert.Equal(new DateTime(2026, 12, 11), values["LastTradeDate"]);
        Assert.Equal(new DateTime(2026, 12, 11, 16, 0, 0), values["LastTradeDateTime"]);
    }

    [Fact]
    public void ErrorPathsReturnMinusOne() {
        var provider = new YahooFinanceWatchListDataProvider();
        var values = new Dictionary<string, object>();
        string missingFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Null keys, a null target dictionary, an empty name, missing paths and malformed XML each
        // return -1 instead of throwing.
        Assert.Equal(-1, provider.GetDataFromFile(null, values, "MSFT.xml"));
        Assert.Equal(-1, provider.GetDataFromFile(Keys, null, "MSFT.xml"));
        Assert.Equal(-1, provider.GetDataFromFile(Keys, values, ""));
        Assert.Equal(-1, provider.GetDataFromFile(Keys, values, missingFolder + ".xml"));
        Assert.Equal(-1, provider.GetDataFromFile(Keys, values, Path.Combine(missingFolder, "MSFT.xml")));
        Assert.Equal(-1, Read("<Symbol>MSFT</Open>", values));
    }

    [Fact]
    public void EmptyBadAndUnlistedElements() {
        var values = new Dictionary<string, object>();
        // An empty Symbol stays an empty string, while an empty or unparsable number is stored as
        // null. Name is not among the read fields, so it is skipped.
        Assert.Equal(0, Read("<Symbol/><Open/><Volume>many</Volume><Name>Microsoft</Name>", values));
        Assert.Equal("", values["Symbol"]);
        Assert.Null(values["Open"]);
        Assert.Null(values["Volume"]);
        Assert.False(values.ContainsKey("Name"));
    }

    [Fact]
    public void ZeroBaseLeavesChangeInPercentUnset() {
        var values = new Dictionary<string, object>();
        // The base is 5 - 5 = 0, so no percentage is stored and nothing is divided by zero.
        Assert.Equal(0, Read("<LastTradePriceOnly>5</LastTradePriceOnly><Change>5</Change>", values));
        Assert.False(values.ContainsKey("ChangeInPercent"));
    }
}
