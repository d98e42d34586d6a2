using UnityEngine;
using System.IO;
using UI;

public class InAppPurchaseDB:XmlSingleton<InAppPurchaseData>
{

	new public static void Init()
	{
		var filePath = XmlConfig.IAPDataPath + Path.DirectorySeparatorChar + XmlConfig.IAPDataXml;
		string xmlContent = Utility.LoadGZipResourceString(X.XML + filePath);
		
		var xmlReader = new XmlReader(xmlContent);

		allDatas = xmlReader.Parse(xmlReader.rootNode[0], processReaderNode);
		
		#if DEBUG
		EmitLogs();
		#endif

		UnloadXML();
	}
	
	new public static InAppPurchaseData processReaderNode(XmlReader reader)
	{
		return InAppPurchaseData.FromXml(reader);
	}
}
