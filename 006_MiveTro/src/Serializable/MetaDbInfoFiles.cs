/*
 * Serializes a MetaDbInfoFile list under the same metadb_info name, each item named files.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
	[CollectionDataContract(Name = "metadb_info", Namespace = "", ItemName = "files")]
	[KnownType(typeof(MetaDbInfoFile[]))]

	public class MetaDbInfoFiles : List<MetaDbInfoFile>
	{
	}
}
