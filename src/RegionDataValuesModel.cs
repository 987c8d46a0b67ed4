/*
 * Represents one table row holding a layer ID, region ID and dictionary ID with a string value,
 * keyed by its base entity's partition and row keys. Its custom serialization writes every public
 * instance property by name. The deserializing constructor sets each entry back onto the property
 * of the same name, so the two stay in step only while the property names match.
 */
using System;
using System.Linq;
using Microsoft.WindowsAzure.StorageClient;
using System.Runtime.Serialization;
using System.Reflection;

namespace FENNELIN.RegionDataValues {
	[Serializable]
	public class RegionDataValuesModel : TableServiceEntity, ISerializable {
		public RegionDataValuesModel(string partitionKey, string rowKey)
			: base(partitionKey, rowKey) {
		}

		public RegionDataValuesModel() {
		}

		private int layerID;
		/// <summary>
		/// Layer identifier - from LayerID
		/// </summary>
		public int LayerID
		{
			get { return layerID; }
			set { layerID = value; }
		}
		private int regionID;
		public int RegionID
		{
			get { return regionID; }
			set { regionID = value; }
		}
		private int dictionaryID;
		public int DictionaryID
		{
			get { return dictionaryID; }
			set { dictionaryID = value; }
		}

		private string dataValue;
		public string DataValue
		{
			get { return dataValue; }
			set { dataValue = value; }
		}
		
		public RegionDataValuesModel(SerializationInfo info, StreamingContext ctxt) {
			//Get the values from info and assign them to the appropriate properties			
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext()) {
				SerializationEntry entry = enumerator.Current;
				// Looks up the property on the runtime type, so entries written for inherited key
				// properties also resolve.
				PropertyInfo prop = this.GetType().GetProperty(entry.Name);
				prop.SetValue(this, entry.Value, null);
			}
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			PropertyInfo[] properties = typeof(RegionDataValuesModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach (PropertyInfo prop in properties) {
				info.AddValue(prop.Name, prop.GetValue(this, null));
			}
		}
	}
}
