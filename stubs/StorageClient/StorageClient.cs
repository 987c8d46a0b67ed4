// Stands in for the Windows Azure StorageClient 1.x library, which no registry here serves;
// Mono's System.Data.Services.Client does the query, URL and Atom work.
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Data.Services.Common;
using System.Linq;

namespace Microsoft.WindowsAzure {
	public class StorageCredentials {
		public string AccountName { get; protected set; }
	}

	/// <summary>
	/// Holds the account name only: requests are not signed.
	/// </summary>
	public class StorageCredentialsAccountAndKey : StorageCredentials {
		public StorageCredentialsAccountAndKey(string accountName, string key) {
			AccountName = accountName;
		}
	}

	public class CloudStorageAccount {
		private static Action<string, Func<string, bool>> _publisher;

		public Uri TableEndpoint { get; private set; }
		public StorageCredentials Credentials { get; private set; }

		public CloudStorageAccount(StorageCredentialsAccountAndKey credentials, bool useHttps) {
			Credentials = credentials;
			TableEndpoint = new Uri((useHttps ? "https://" : "http://") + credentials.AccountName + ".table.core.windows.net");
		}

		public static void SetConfigurationSettingPublisher(Action<string, Func<string, bool>> publisher) {
			_publisher = publisher;
		}

		/// <summary>
		/// Parses the connection string that the publisher gives for the setting:
		/// AccountName=…;AccountKey=…;TableEndpoint=….
		/// </summary>
		public static CloudStorageAccount FromConfigurationSetting(string settingName) {
			if (_publisher == null) throw new InvalidOperationException("SetConfigurationSettingPublisher needs to be called first.");
			string value = null;
			_publisher(settingName, v => { value = v; return true; });
			// Only AccountName, AccountKey and TableEndpoint are read, and a missing one throws
			// KeyNotFoundException; the library also accepts strings without TableEndpoint, such
			// as with DefaultEndpointsProtocol, and builds the endpoints itself.
			var pairs = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
			var credentials = new StorageCredentialsAccountAndKey(pairs["AccountName"], pairs["AccountKey"]);
			return new CloudStorageAccount(credentials, false) { TableEndpoint = new Uri(pairs["TableEndpoint"]) };
		}
	}
}

namespace Microsoft.WindowsAzure.StorageClient {
	[DataServiceKey("PartitionKey", "RowKey")]
	public class TableServiceEntity {
		public TableServiceEntity(string partitionKey, string rowKey) {
			PartitionKey = partitionKey;
			RowKey = rowKey;
		}

		public TableServiceEntity() {}

		public string PartitionKey { get; set; }
		public string RowKey { get; set; }
	}

	public class TableServiceContext : DataServiceContext {
		/// <summary>
		/// The credentials are ignored, unlike the library, which signs each request with them.
		/// </summary>
		public TableServiceContext(string baseAddress, StorageCredentials credentials)
			: base(new Uri(baseAddress)) {
			IgnoreMissingProperties = true;
		}
	}

	public static class TableServiceExtensionMethods {
		public static CloudTableQuery<T> AsTableServiceQuery<T>(this IQueryable<T> query) {
			return new CloudTableQuery<T>((DataServiceQuery<T>)query);
		}
	}

	public class CloudTableQuery<T> {
		private readonly DataServiceQuery<T> _query;

		public CloudTableQuery(DataServiceQuery<T> query) {
			_query = query;
		}

		/// <summary>
		/// Runs the query again from each continuation that the service gives, until it gives none.
		/// </summary>
		public IEnumerable<T> Execute() {
			var query = _query;
			while (true) {
				var response = (QueryOperationResponse<T>)query.Execute();
				foreach (var entity in response) yield return entity;
				string partitionKey, rowKey;
				if (!response.Headers.TryGetValue("x-ms-continuation-NextPartitionKey", out partitionKey)
					|| !response.Headers.TryGetValue("x-ms-continuation-NextRowKey", out rowKey)) yield break;
				query = _query.AddQueryOption("NextPartitionKey", partitionKey).AddQueryOption("NextRowKey", rowKey);
			}
		}
	}
}
