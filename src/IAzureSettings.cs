/*
 * Declares the connection-string and table-name settings that the table context exposes.
 */
namespace FENNELIN.RegionDataValues {
	internal interface IAzureSettings {
		string AzureTableDataConnectionString { get; set; }
		string DataTableName { get; set; }
	}
}
