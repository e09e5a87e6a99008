// Does the host program's part: the watch-list keys come from the arguments; the quote is
// downloaded into the cache file that the provider names, in the current folder, and read back.
var keys = new List<string>(args);
var provider = new RenlaLix.YahooFinanceWatchListDataProvider();
provider.Initialize(new Dictionary<string, object>());
string file = provider.GetDataKey(keys);
string url = provider.GetDataUrl(keys);
if (url != null) {
    using (var client = new HttpClient()) {
        File.WriteAllBytes(file, await client.GetByteArrayAsync(url));
    }
}
var values = new Dictionary<string, object>();
Console.WriteLine(provider.GetDataFromFile(keys, values, file));
foreach (var pair in values) {
    Console.WriteLine($"{pair.Key} = {pair.Value}");
}
