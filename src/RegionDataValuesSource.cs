using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Services.Client;
using Microsoft.WindowsAzure.StorageClient;

namespace FENNELIN.RegionDataValues {
	/// <summary>
	/// Every read below sets NoTracking and catches all failures, returning null, so callers cannot
	/// tell an empty result from an error or missing prefix.
	/// </summary>
	public class RegionDataValuesSource {
		private readonly RegionDataValuesServiceContext _serviceContext;

		public RegionDataValuesSource() {
			var storageAccount = AzureTableInitialization.GetAccount();
			_serviceContext = new RegionDataValuesServiceContext(storageAccount.TableEndpoint.ToString(), storageAccount.Credentials);
		}
		
		/// <summary>
		/// Reads all data contained in azure table on the basis on current partition key-(ex. toProcessioning) 
		/// </summary>
		/// <param name="prefix"></param>
		/// <returns></returns>
		public IEnumerable<RegionDataValuesModel> Read(string prefix) {
			if (string.IsNullOrEmpty(prefix)) return null;

			_serviceContext.MergeOption = MergeOption.NoTracking;
			try {
				// The whole prefix search becomes a table query on PartitionKey; a prefix "abc"
				// matches "abc__7" and "abcd" alike.
				var query = _serviceContext.DataTable.Where(c => c.PartitionKey.StartsWith(prefix));
				try {
					// AsTableServiceQuery lets Execute follow continuation tokens, so the list
					// holds every page, not only the first.
					return query.AsTableServiceQuery().Execute().ToList();
				} catch (Exception) { return null; }
			} catch (Exception) { return null; }
		}
		/// <summary>
		/// Reads data based on its partition key prefix and region ID
		/// </summary>
		/// <param name="prefix">Partition key prefix</param>
		/// <param name="regionID">Region ID - appended to the partition key</param>
		/// <returns>A list of region data values</returns>
		public IEnumerable<RegionDataValuesModel> Read(string prefix, int regionID) {
			if (string.IsNullOrEmpty(prefix)) return null;

			// Partition keys join prefix and region with a double underscore; prefix "p", region 7
			// gives "p__7".
			var partitionKey = prefix + "__" + regionID;

			_serviceContext.MergeOption = MergeOption.NoTracking;
			try {
				var query = _serviceContext.DataTable.Where(c => c.PartitionKey==partitionKey);
				try {
					return query.AsTableServiceQuery().Execute().ToList();
				} catch (Exception) { return null; }
			} catch (Exception) { return null; }
		}

		public RegionDataValuesModel Read(string prefix, int regionID, int dictionaryID)
		{
			if (string.IsNullOrEmpty(prefix)) return null;
			var partitionKey = prefix;
			// Here the prefix alone is the partition key and region and dictionary form the row
			// key; region 7, dictionary 3 gives "7__3".
			var rowKey = regionID + "__" + dictionaryID;
			_serviceContext.MergeOption = MergeOption.NoTracking;
			try
			{
				// This query runs without AsTableServiceQuery and returns the first match or null.
				return _serviceContext.DataTable.Where(c => c.PartitionKey == partitionKey && c.RowKey ==rowKey).FirstOrDefault();
			}
			catch (Exception)
			{
				return null;
			}
		}

	}
}
