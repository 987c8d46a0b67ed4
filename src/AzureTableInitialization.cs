/*
 * Holds process-wide storage settings in static fields and turns them into a storage account.
 * SetAzureTableContextDefaults must run before GetAccount, since GetAccount returns null while the
 * connection string is empty. The table context reads the same static fields for its table name.
 */
using System;
using Microsoft.WindowsAzure.StorageClient;

namespace FENNELIN.RegionDataValues {
	public class AzureTableInitialization {
		internal const string HardCodeTableName = "RegionDataValues";
		internal static string AzureTableDataConnectionString;
		internal static string DataTableName;

		/// <summary>
		/// Defaults to true, so GetAccount treats the stored connection string as a configuration
		/// setting name unless this is cleared first.
		/// </summary>
		private static bool _isCloudApplication = true;
		public static bool IsCloudApplication {
			get { return _isCloudApplication; }
			set { _isCloudApplication = value; }
		}

		private static string _accountName;
		public static string AccountName {
			get { return _accountName; }
			set { _accountName = value; }
		}

		private static string _accountKey;
		public static string AccountKey {
			get { return _accountKey; }
			set { _accountKey = value; }
		}

		
		/// <summary>
		/// Always sets the table name to the fixed value; an empty connection string leaves the
		/// stored setting empty and throws.
		/// </summary>
		public static void SetAzureTableContextDefaults(string azureDataConnectionString) {
			AzureTableDataConnectionString = azureDataConnectionString;
			DataTableName = HardCodeTableName;

			if (string.IsNullOrEmpty(AzureTableDataConnectionString)) {
				throw new NullReferenceException("The azure DataConnectionString is missing or " +
						"there is no table name given. Additionally the DataConnectionString must match your service configuration.");
			}
		}

		public static Microsoft.WindowsAzure.CloudStorageAccount GetAccount() {
			// Checked in both modes, so an account built from AccountName and AccountKey still
			// needs a non-empty connection string stored.
			if (string.IsNullOrEmpty(AzureTableDataConnectionString)) return null;
			if (_isCloudApplication) return Microsoft.WindowsAzure.CloudStorageAccount.FromConfigurationSetting(AzureTableDataConnectionString);
			var credentials = new Microsoft.WindowsAzure.StorageCredentialsAccountAndKey(AccountName, AccountKey);
			// The true argument selects HTTPS endpoints.
			return new Microsoft.WindowsAzure.CloudStorageAccount(credentials, true);
		}
	}
}
