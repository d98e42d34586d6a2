using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Base of the rows of the XML tables: the id, name, text and art every kind of row has. Each
/// kind reads its own row with a static FromXml (or Init from a parsed dictionary) and keeps the
/// loaded rows in its own static allDatas.
/// </summary>
[Serializable]
public class DuckableData
{
	/// <summary>
	/// The rows of the table, as the table holder stores them; each kind hides this with an array
	/// of its own type.
	/// </summary>
	public static DuckableData[] allDatas { get; set; }

	public string id;

	public string Name;

	public string description;

	/// <summary>
	/// Designer notes from the table, not shown to players.
	/// </summary>
	public string notes;

	public Texture2D icon;

	public string AssetBundleName;

	public string AssetName;

	/// <summary>
	/// The sort_order cell as written in the table.
	/// </summary>
	public string sortOrder;

	public string ID
	{
		get { return id; }
	}

	/// <summary>
	/// Reads the columns every row has: id, fc_name and description (missing ones stay null).
	/// </summary>
	public static DuckableData FromXml(XmlReader reader)
	{
		DuckableData data = new DuckableData();
		data.id = reader.TryGetString("id");
		data.Name = reader.TryGetString("fc_name");
		data.description = reader.TryGetString("description");
		return data;
	}

	/// <summary>
	/// Fills the row from a parsed dictionary: id, name and description (missing ones stay null).
	/// </summary>
	public virtual void Init(Dictionary<string, object> kvs)
	{
		id = TFUtils.TryLoadString(kvs, "id");
		Name = TFUtils.TryLoadString(kvs, "name");
		description = TFUtils.TryLoadString(kvs, "description");
	}

	/// <summary>
	/// Logs the row's public fields as one line, "typeName: key=value, ...", to check what a table
	/// loaded.
	/// </summary>
	public void EmitKeyValueLogs(string typeName)
	{
		StringBuilder line = new StringBuilder(typeName).Append(":");
		FieldInfo[] fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
		for (int i = 0; i < fields.Length; i++)
		{
			line.Append(i == 0 ? " " : ", ").Append(fields[i].Name).Append("=").Append(fields[i].GetValue(this));
		}
		Debug.Log(line.ToString());
	}
}
