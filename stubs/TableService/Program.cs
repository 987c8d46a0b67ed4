// Stands in for the Azure Table service, which can't be had here: tables in memory, any account
// name, no key checked, Atom as WCF Data Services 1.0 speaks it. Arguments: port, page size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace TableService {
	public static class Program {
		private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
		private static readonly XNamespace Data = "http://schemas.microsoft.com/ado/2007/08/dataservices";
		private static readonly XNamespace Metadata = Data.NamespaceName + "/metadata";
		/// <summary>
		/// One condition of a filter or key: startswith(Name,'value'), Name eq 'value' or Name='value'.
		/// </summary>
		private static readonly Regex Condition = new Regex(@"(?:startswith\((\w+),|(\w+)(?: eq |=))'((?:[^']|'')*)'");
		private static readonly Dictionary<string, SortedDictionary<string, XElement>> _tables = new Dictionary<string, SortedDictionary<string, XElement>>();

		public static void Main(string[] args) {
			Start(args.Length > 0 ? int.Parse(args[0]) : 10002, args.Length > 1 ? int.Parse(args[1]) : 1000);
			Thread.Sleep(Timeout.Infinite);
		}

		public static void Start(int port, int pageSize) {
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() => { while (true) Serve(listener.GetContext(), pageSize); }) { IsBackground = true }.Start();
		}

		private static void Serve(HttpListenerContext context, int pageSize) {
			var request = context.Request;
			var response = context.Response;
			try {
				var path = Regex.Match(Uri.UnescapeDataString(request.Url.AbsolutePath), @"^/(\w+)/(\w+)(?:\((.*)\))?$");
				var name = path.Groups[1].Value + "/" + path.Groups[2].Value;
				var tableUri = "http://" + request.Url.Authority + "/" + name;
				SortedDictionary<string, XElement> table;
				// A table comes into being at its first insert, unlike the service, which answers
				// 404 to an insert into a table that was never created.
				if (!_tables.TryGetValue(name, out table) && request.HttpMethod == "POST") {
					_tables[name] = table = new SortedDictionary<string, XElement>(StringComparer.Ordinal);
				}
				XElement reply = null;
				if (table == null) {
					response.StatusCode = 404;
				} else if (request.HttpMethod == "POST") {
					var properties = XElement.Load(request.InputStream).Descendants(Metadata + "properties").First();
					table.Add(Value(properties, "PartitionKey") + "\n" + Value(properties, "RowKey"), properties);
					reply = Entry(tableUri, properties);
					response.StatusCode = 201;
					response.AddHeader("Location", reply.Element(Atom + "id").Value);
				} else {
					// Every matched condition must hold whatever joins them, and comparisons other
					// than eq, such as gt or lt, are skipped; the service applies them all and has
					// no startswith.
					var conditions = Condition.Matches(path.Groups[3].Value + " " + request.QueryString["$filter"]).Cast<Match>().ToList();
					var from = request.QueryString["NextPartitionKey"] + "\n" + request.QueryString["NextRowKey"];
					var found = table.Where(e => string.CompareOrdinal(e.Key, from) >= 0 && conditions.All(c => Holds(c, e.Value)))
						.Select(e => e.Value).Take(pageSize + 1).ToList();
					if (path.Groups[3].Value != "") {
						if (found.Count == 0) response.StatusCode = 404;
						else reply = Entry(tableUri, found[0]);
					} else {
						if (found.Count > pageSize) {
							response.AddHeader("x-ms-continuation-NextPartitionKey", Value(found[pageSize], "PartitionKey"));
							response.AddHeader("x-ms-continuation-NextRowKey", Value(found[pageSize], "RowKey"));
							found.RemoveAt(pageSize);
						}
						reply = new XElement(Atom + "feed", new XElement(Atom + "id", tableUri), found.Select(p => Entry(tableUri, p)));
					}
				}
				if (reply != null) {
					response.ContentType = "application/atom+xml;charset=utf-8";
					reply.Save(response.OutputStream);
				}
			} catch (Exception e) {
				// SortedDictionary.Add refuses a key that is there already.
				response.StatusCode = e is ArgumentException ? 409 : 400;
			}
			response.Close();
		}

		private static string Value(XElement properties, string name) {
			return (string)properties.Element(Data + name) ?? "";
		}

		private static bool Holds(Match condition, XElement properties) {
			var startsWith = condition.Groups[1].Success;
			var actual = Value(properties, startsWith ? condition.Groups[1].Value : condition.Groups[2].Value);
			var value = condition.Groups[3].Value.Replace("''", "'");
			return startsWith ? actual.StartsWith(value, StringComparison.Ordinal) : actual == value;
		}

		private static XElement Entry(string tableUri, XElement properties) {
			var id = tableUri + "(PartitionKey='" + Uri.EscapeDataString(Value(properties, "PartitionKey").Replace("'", "''"))
				+ "',RowKey='" + Uri.EscapeDataString(Value(properties, "RowKey").Replace("'", "''")) + "')";
			return new XElement(Atom + "entry",
				new XElement(Atom + "id", id),
				new XElement(Atom + "link", new XAttribute("rel", "edit"), new XAttribute("href", id)),
				new XElement(Atom + "content", new XAttribute("type", "application/xml"), properties));
		}
	}
}
