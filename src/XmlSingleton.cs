using System.Xml;
using System.Reflection;

public class XmlSingleton<T> where T : DuckableData
{
	static public T[] allDatas { get; set; }
	
	public static void Init()
	{
		var type = typeof(T);
		var method = type.GetMethod( "TextAssetPath", BindingFlags.Static | BindingFlags.Public );
		var filePath = method.Invoke( null, new object[]{} ) as string;
		var content = Utility.LoadGZipResourceString( filePath );
		InitFromString( content );
	}
	
	public static void InitFromString( string content )
	{
		var xmlReader		= new XmlReader( content );
		allDatas			= xmlReader.Parse( xmlReader.rootNode[0], processReaderNode );
		UnloadXML();

		#if DEBUG
		EmitLogs();
		#endif
	}
	
	public static void processXMLData(XmlReader reader)
	{
		allDatas = reader.Parse(reader.rootNode[0], processReaderNode);
		
		#if DEBUG
		EmitLogs();
		#endif
	}
	
	public static T processReaderNode(XmlReader reader)
	{	
		return default(T);
	}
	
	public static void UnloadXML()
	{
		var type = typeof(T);
		var method = type.GetMethod("TextAssetPath", BindingFlags.Static | BindingFlags.Public);
		var filePath=method.Invoke(null, new object[]{}) as string;
		Utility.UnloadResource(filePath);
	}
	
	#region Emit Logs
	protected static void EmitLogs()
	{
		foreach( var data in allDatas )
		{
			data.EmitKeyValueLogs( typeof( T ).ToString() );
		}
	}
	#endregion
}
