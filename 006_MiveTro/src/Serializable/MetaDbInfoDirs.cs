/*
 * Serializes a MetaDbInfoDir list as an unnamespaced metadb_info element, each item named dirs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiveTro.Serializable
{
	[CollectionDataContract(Name = "metadb_info", Namespace = "", ItemName = "dirs")]
	[KnownType(typeof(MetaDbInfoDir[]))]
	public class MetaDbInfoDirs : List<MetaDbInfoDir>
	{
	}
}
