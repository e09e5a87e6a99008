// Stand-in for the quotes service that the provider's URL names (its YQL quotes table), which is
// gone. It answers GET /v1/public/yql?q=... from a quotes CSV given as --quotes FILE: first row the
// column names, used as element names, first column Symbol.
using System.Text.RegularExpressions;
using System.Xml.Linq;

var app = WebApplication.CreateBuilder(args).Build();
var rows = File.ReadAllLines(app.Configuration["quotes"]).Select(line => line.Split(',')).ToList();
string[] columns = rows[0];
var quotes = rows.Skip(1).ToDictionary(row => row[0]);
app.MapGet("/v1/public/yql", (string q) => {
    var results = new XElement("results");
    foreach (string symbol in Regex.Match(q, "symbol in \\(\"([^\"]*)\"\\)").Groups[1].Value.Split(',')) {
        // A symbol that the file lacks gets its Symbol and an empty element for each other column.
        string[] row = quotes.GetValueOrDefault(symbol) ?? new[] { symbol };
        results.Add(new XElement("quote", new XAttribute("symbol", symbol),
            columns.Select((column, i) => new XElement(column, string.IsNullOrEmpty(row.ElementAtOrDefault(i)) ? null : row[i]))));
    }
    return Results.Content(new XElement("query", results).ToString(), "text/xml");
});
app.Run();
