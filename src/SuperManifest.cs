/*
 * Describes the downloadable content as JSON: m_DownloadStages maps a stage name to batch names,
 * m_Batches maps a batch name to bundle friendly names, and m_ABDesciptions maps each friendly
 * name to its size and hash. FromJSON returns null instead of throwing when the text does not
 * parse.
 */
using System.Collections.Generic;
using System;

public class SuperManifest
{
	public class ABDesc
	{
		public string	m_Name;
		public uint		m_SizeBytes;
		public string	m_MD5Hash;
	};
	
	public class BatchInfo
	{
		public string				m_Name;
		public string				m_ZipName;
		public uint					m_ZipSizeBytes;
		public List<string> 		m_AssetBundles;
	};
	
	public string							m_BuildNumber;
	public bool								m_CustomCompressed;
	public Dictionary<string, ABDesc> 		m_ABDesciptions;
	public Dictionary<string, BatchInfo>	m_Batches;
	
	public Dictionary<string, List<string> >m_DownloadStages;
	
	public string ToJSON()
	{
		string sJSON = JSONSerializer.Serialize(GetType(), this, true);
		return sJSON;
	}
	
	public static SuperManifest FromJSON(string sJSON)
	{
		SuperManifest oSuperManifest = null;
		try
		{
			oSuperManifest = JSONSerializer.Deserialize(typeof(SuperManifest), sJSON) as SuperManifest;
		}
		catch (Exception)
		{
		}
		return oSuperManifest;
	}
}
