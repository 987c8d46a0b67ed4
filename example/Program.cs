/*
 * Reads the storage account settings from the application's app settings, writes three sample
 * entities to the data table, and reads them back through each of the three Read overloads,
 * printing every result.
 */
using System;
using System.Configuration;
using FENNELIN.RegionDataValues;
using Microsoft.WindowsAzure;

namespace Example {
	public static class Program {
		public static void Main() {
			// The publisher hands the value of the named app setting to the storage library, so it
			// has to be set before any account is read from configuration.
			CloudStorageAccount.SetConfigurationSettingPublisher((name, set) => set(ConfigurationManager.AppSettings[name]));
			AzureTableInitialization.SetAzureTableContextDefaults("DataConnectionString");

			var account = AzureTableInitialization.GetAccount();
			var context = new RegionDataValuesServiceContext(account.TableEndpoint.ToString(), account.Credentials);
			context.AddObject(context.DataTableName, new RegionDataValuesModel("population__7", "1") { RegionID = 7, DataValue = "1200" });
			context.AddObject(context.DataTableName, new RegionDataValuesModel("population__8", "1") { RegionID = 8, DataValue = "800" });
			context.AddObject(context.DataTableName, new RegionDataValuesModel("population", "7__3") { LayerID = 2, RegionID = 7, DictionaryID = 3, DataValue = "42" });
			// SaveChanges sends all three inserts; running the example again against the same
			// storage makes it fail, since these partition and row keys exist already.
			context.SaveChanges();

			var source = new RegionDataValuesSource();
			foreach (var value in source.Read("population")) Print("Read(\"population\")", value);
			foreach (var value in source.Read("population", 7)) Print("Read(\"population\", 7)", value);
			Print("Read(\"population\", 7, 3)", source.Read("population", 7, 3));
		}

		private static void Print(string read, RegionDataValuesModel value) {
			Console.WriteLine("{0}: {1} / {2}: layer {3}, region {4}, dictionary {5}, value {6}", read,
				value.PartitionKey, value.RowKey, value.LayerID, value.RegionID, value.DictionaryID, value.DataValue);
		}
	}
}
