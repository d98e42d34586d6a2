/*
 * Wraps an XmlDocument and reads records through a cursor, the reader property. Parse points the
 * cursor at each element child of a node except sub_info and hands this reader to a callback that
 * builds one record. The getters read attributes of the node under the cursor, and most of them
 * turn a missing or unparsable attribute into a default instead of throwing.
 */
using UnityEngine;
using System;
using System.Xml;

public class XmlReader
{
	XmlDocument document;
    public XmlNodeList rootNode;

	public XmlReader(string content)
    {
		document = new XmlDocument();
		document.XmlResolver = null;
		document.LoadXml(content);
		// Without an XmlAsset element, rootNode is empty and rootNode[0] is null.
		rootNode = document.GetElementsByTagName("XmlAsset");//the wrapper node of xml
    }
	
	/// <summary>
	/// Counts the qualifying children first to size the array, then fills it in order: children a,
	/// sub_info, b give two entries. Any exception, including one from process, is logged, a quit
	/// is requested and null is returned.
	/// </summary>
	public T[] Parse<T>(XmlNode node, Func<XmlReader, T> process)
    {
		try
		{
			var count = node.ChildNodes.Count;
			var length = 0;
			for (var i=0; i<count; i++)
			{
				if (IsArray(node.ChildNodes[i])){
					length++;
				}
			}
			
			var dataArray = new T[length];
			
			var j = 0;
			for (var i=0; i<count; i++)
			{
				if ( IsArray(node.ChildNodes[i]) )
				{
					var node2 = node.ChildNodes[i];
					this.reader = node2;
					dataArray[j] = process(this);
					j++;	
				}
			}
			return dataArray;
		}
		catch(Exception e)
		{
			Debug.LogError(e);
			Application.Quit();
			return null;
		}
    }
	
	public T TryRead<T>(string nodeName, Func<XmlReader, T> process)
    {
        try
        {
            // On success the cursor stays on the child node. If nothing matches, default(T) comes
            // back and the cursor stays where it was.
            var node = reader.SelectSingleNode(nodeName);
			if (node == null) return default(T);
			this.reader = node;
			return process(this);
        }
        catch
        {
            return default(T);
        }
    }

	/// <summary>
	/// Unlike the getters below, this throws when the attribute is missing; a dash followed by a
	/// space loses the space.
	/// </summary>
	public string this[string key]
    {
        get
        {
            return reader.Attributes[key].Value.Replace("- ","-");
        }
    }
	
	
	/// <summary>
	/// Matching is case-sensitive; a missing attribute or an unknown name returns defaultValue, but
	/// a number such as "7" parses even when no member has that value.
	/// </summary>
	public T FromAttribute<T>(string key,T defaultValue) where T:struct
	{
		try
		{
			return (T)Enum.Parse(typeof(T),reader.Attributes[key].Value.Replace("- ","-"));
		}
		catch
		{
			return defaultValue;
		}
	}
	
	public bool TryGetString(string key,out string s)
	{
        try
        {
            s = reader.Attributes[key].Value;
			return true;
        }
        catch
        {
            s = null;
            return false;
        }
	}
	
	public string TryGetString(string key,string defaultValue)
	{
        try
        {
			return reader.Attributes[key].Value;
        }
        catch
        {
            return defaultValue;
        }
	}
	
    public string TryGetString(string key) 
    {
        try
        {
            return reader.Attributes[key].Value;
        }
        catch
        {
            return null;
        }
	
    }

	/// <summary>
	/// int.Parse uses the current culture; blanks, decimals and values beyond Int32 all give 0 and
	/// false.
	/// </summary>
	public bool TryGetInt(string key,out int i)
	{
        try
        {
            i = int.Parse(reader.Attributes[key].Value);
			return true;
        }
        catch
        {
            i = 0;
            return false;
        }
	}
	
	public int TryGetInt(string key,int defaultValue)
	{
        try
        {
			return int.Parse(reader.Attributes[key].Value);
        }
        catch
        {
			return defaultValue;
        }
	}
	
	public int TryGetInt(string key)
	{
        try
        {
			return int.Parse(reader.Attributes[key].Value);
        }
        catch
        {
            return 0;
        }
	}
	
	public bool TryGetFloat(string key,out float f)
	{
        try
        {
            // The tables write a dot as the decimal mark, whatever the device's culture.
            f = float.Parse(reader.Attributes[key].Value, System.Globalization.CultureInfo.InvariantCulture);
			return true;
        }
        catch
        {
            f = 0;
            return false;
        }
	}
	
	public float TryGetFloat(string key,float defaultValue)
	{
        try
        {
			return float.Parse(reader.Attributes[key].Value, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
			return defaultValue;
        }
	}
	
	/// <summary>
	/// Keeps any "- " spacing, unlike FromAttribute, and on failure outputs the value 0.
	/// </summary>
	public bool TryGetEnum<T>(string key, out T output) where T:struct
	{
		try
		{
			var text = reader.Attributes[key].Value;
			output = (T)Enum.Parse(typeof(T), text);
			return true;
		}
		catch
		{
			output = default(T);
			return false;
		}
	}

	#region IMPLEMENTATION_M@FIX_NULL_ERROR
	public XmlNode parent		= null;
	/// <summary>
	/// Before any node is assigned, or after null is assigned, the cursor is the first XmlAsset
	/// element.
	/// </summary>
	public XmlNode reader
	{
		get{ return _reader ?? rootNode[0]; }
		set	{ _reader = value;}
	}

	public XmlNode sibling;	//deprecate
	public XmlNode subNode;	//deprecate

	private XmlNode _reader = null;
	
	/// <summary>
	/// Text and comment nodes are skipped as well.
	/// </summary>
	bool IsArray(XmlNode node)
	{
		return node is XmlElement && (node as XmlElement).Name != "sub_info";
	}
	
	#endregion IMPLEMNTATION_@FIX_NULL_ERROR
	
}
