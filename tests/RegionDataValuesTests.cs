/*
 * Tests the region data reading code against the in-memory table service, started on port 10102
 * with two entities per page, so that prefix reads have to follow continuations. The static
 * constructor points the configuration publisher at a connection string held in code and seeds
 * seven entities once. Each test calls Source first to put cloud mode and the setting name back,
 * because the account test turns cloud mode off and the empty-string test leaves no account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.WindowsAzure;
using Xunit;

namespace FENNELIN.RegionDataValues.Tests {
	/// <summary>
	/// One class, so that the tests, which share the static settings, never run in parallel.
	/// </summary>
	public class RegionDataValuesTests {
		static RegionDataValuesTests() {
			// With a page size of 2, the five entities whose partition starts with abc come back
			// in pages of 2, 2 and 1.
			TableService.Program.Start(10102, 2);
			var settings = new Dictionary<string, string> {
				{ "DataConnectionString", "AccountName=test;AccountKey=a2V5;TableEndpoint=http://127.0.0.1:10102/test" }
			};
			CloudStorageAccount.SetConfigurationSettingPublisher((name, set) => set(settings[name]));
			Source();
			var account = AzureTableInitialization.GetAccount();
			var context = new RegionDataValuesServiceContext(account.TableEndpoint.ToString(), account.Credentials);
			// abc__7 is listed twice, but each entry gets its own GUID row key, so both are
			// stored; ab and xabc are near misses that a prefix read must leave out.
			foreach (var partitionKey in new[] { "abc__7", "abc__7", "abcd", "ab", "xabc", "abc__8" }) {
				context.AddObject(context.DataTableName, new RegionDataValuesModel(partitionKey, Guid.NewGuid().ToString()));
			}
			context.AddObject(context.DataTableName, new RegionDataValuesModel("abc", "7__3") { LayerID = 2, RegionID = 7, DictionaryID = 3, DataValue = "42" });
			context.SaveChanges();
		}

		private static RegionDataValuesSource Source() {
			AzureTableInitialization.IsCloudApplication = true;
			AzureTableInitialization.SetAzureTableContextDefaults("DataConnectionString");
			return new RegionDataValuesSource();
		}

		private static string Describe(RegionDataValuesModel value) {
			return string.Join(" ", value.PartitionKey, value.RowKey, value.LayerID, value.RegionID, value.DictionaryID, value.DataValue);
		}

		[Fact]
		public void AccountComesFromTheSettingInCloudModeAndFromNameAndKeyOtherwise() {
			Source();
			// In cloud mode, the endpoint is the TableEndpoint from the connection string; outside
			// it, the test expects the https endpoint built from AccountName.
			Assert.Equal(new Uri("http://127.0.0.1:10102/test"), AzureTableInitialization.GetAccount().TableEndpoint);
			AzureTableInitialization.IsCloudApplication = false;
			AzureTableInitialization.AccountName = "region";
			AzureTableInitialization.AccountKey = "a2V5";
			Assert.Equal(new Uri("https://region.table.core.windows.net"), AzureTableInitialization.GetAccount().TableEndpoint);
		}

		[Fact]
		public void ReadByPrefixFindsEveryPartitionStartingWithItAcrossPages() {
			// The expected order is ordinal: abc comes first, and abcd comes after abc__8 because
			// d sorts after the underscore.
			Assert.Equal(new[] { "abc", "abc__7", "abc__7", "abc__8", "abcd" }, Source().Read("abc").Select(v => v.PartitionKey));
		}

		[Fact]
		public void ReadByRegionFindsThatPartitionOnly() {
			Assert.Equal(new[] { "abc__7", "abc__7" }, Source().Read("abc", 7).Select(v => v.PartitionKey));
		}

		[Fact]
		public void ReadByDictionaryFindsTheOneEntityWithItsValues() {
			// Describe joins partition, row, layer, region, dictionary and value, so this checks
			// that every stored property was read back.
			Assert.Equal("abc 7__3 2 7 3 42", Describe(Source().Read("abc", 7, 3)));
		}

		[Fact]
		public void ModelRoundTripsThroughBinaryFormatter() {
			var model = new RegionDataValuesModel("abc", "7__3") { LayerID = 2, RegionID = 7, DictionaryID = 3, DataValue = "42" };
			var formatter = new BinaryFormatter();
			var stream = new MemoryStream();
			formatter.Serialize(stream, model);
			stream.Position = 0;
			var copy = (RegionDataValuesModel)formatter.Deserialize(stream);
			Assert.Equal(Describe(model), Describe(copy));
		}

		[Fact]
		public void ReadsGiveNullForAnEmptyPrefixOrNoSuchEntity() {
			var source = Source();
			Assert.Null(source.Read(""));
			Assert.Null(source.Read("", 7));
			Assert.Null(source.Read(null, 7, 3));
			Assert.Null(source.Read("abc", 7, 4));
		}

		[Fact]
		public void EmptyConnectionStringThrowsAndLeavesNoAccount() {
			Assert.Throws<NullReferenceException>(() => AzureTableInitialization.SetAzureTableContextDefaults(""));
			Assert.Null(AzureTableInitialization.GetAccount());
			Assert.Throws<NullReferenceException>(() => new RegionDataValuesSource());
		}
	}
}
