/*
 * Queries region data rows through a table service context. Its settings properties read and write
 * the static fields of AzureTableInitialization, so a value set through any context applies to
 * every context.
 */
using System.Linq;
using Microsoft.WindowsAzure.StorageClient;

namespace FENNELIN.RegionDataValues {
	public class RegionDataValuesServiceContext : TableServiceContext, IAzureSettings {
		public RegionDataValuesServiceContext(string baseAddress, Microsoft.WindowsAzure.StorageCredentials credentials)
			: base(baseAddress, credentials) {}
		public string AzureTableDataConnectionString {
			get { return AzureTableInitialization.AzureTableDataConnectionString; }
			set { AzureTableInitialization.AzureTableDataConnectionString = value; }
		}

		public string DataTableName {
			get { return AzureTableInitialization.DataTableName; }
			set { AzureTableInitialization.DataTableName = value; }
		}

		public IQueryable<RegionDataValuesModel> DataTable {
			// Uses the table name stored at the moment of each access.
			get { return CreateQuery<RegionDataValuesModel>(AzureTableInitialization.DataTableName); }
		}
	}
}
