using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One data table of the game: loads its JSON blueprint (an array of row objects) from the shipped
/// StreamingAssets folder, builds one T per row through Populate, and serves the rows by ID or by
/// position in the file.
/// </summary>
/// <remarks>
/// The managers that other tables need are loaded first (AddDependency), since their rows look
/// those tables up while they populate.
/// </remarks>
public class DataManager<T> : IDataManager where T : class, ILoadableData
{
	/// <summary>
	/// Rows by ID. When an ID appears twice the first row is kept here.
	/// </summary>
	protected Dictionary<string, T> Database = new Dictionary<string, T>();

	/// <summary>
	/// Every row in file order, including rows whose ID was already taken.
	/// </summary>
	protected List<T> DatabaseArray = new List<T>();

	private List<IDataManager> m_Dependencies = new List<IDataManager>();

	private bool m_Loading;

	private float m_LoadProgress;

	/// <summary>
	/// The table file under StreamingAssets, e.g. Blueprints/db_Gem.json.
	/// </summary>
	public string FilePath { get; protected set; }

	/// <summary>
	/// True once a load has finished, also when the table could not be read (an error is logged
	/// then and the table stays empty); Unload sets it back.
	/// </summary>
	public bool IsLoaded { get; set; }

	/// <summary>
	/// Loads the dependencies that are not loaded yet, then this table. Does nothing when the table
	/// is loaded or already loading, so a dependency cycle ends.
	/// </summary>
	public IEnumerator Load()
	{
		if (IsLoaded || m_Loading)
		{
			yield break;
		}

		m_Loading = true;
		foreach (IDataManager dependency in m_Dependencies)
		{
			if (dependency != null && !dependency.IsLoaded)
			{
				IEnumerator dependencyLoad = dependency.Load();
				while (dependencyLoad.MoveNext())
				{
					yield return dependencyLoad.Current;
				}
			}
		}

		IEnumerator ownLoad = LoadLocalJson();
		while (ownLoad.MoveNext())
		{
			yield return ownLoad.Current;
		}
		m_Loading = false;
	}

	/// <summary>
	/// Reads and parses this table's file, without loading the dependencies. The file is read, one
	/// frame passes, then the rows are built.
	/// </summary>
	public IEnumerator LoadLocalJson()
	{
		m_LoadProgress = 0f;
		string json = null;
		if (string.IsNullOrEmpty(FilePath))
		{
			Debug.LogError("DataManager: " + GetType().Name + " has no table file");
		}
		else
		{
			string path = TFUtils.GetStreamingAssetsFile(FilePath);
			if (File.Exists(path))
			{
				json = File.ReadAllText(path);
			}
			else
			{
				Debug.LogError("DataManager: table file not found: " + path);
			}
		}

		m_LoadProgress = 0.5f;
		yield return null;

		if (json != null)
		{
			List<object> rows = MiniJSON.Json.Deserialize(json) as List<object>;
			if (rows == null)
			{
				Debug.LogError("DataManager: " + FilePath + " is not a JSON array of rows");
			}
			else
			{
				try
				{
					ParseRows(rows);
					PostLoad();
				}
				catch (Exception e)
				{
					// A bad row stops this table; the rows read before it stay.
					Debug.LogError("DataManager: failed to load " + FilePath + ": " + e);
				}
			}
		}

		m_LoadProgress = 1f;
		IsLoaded = true;
	}

	/// <summary>
	/// Empties the table so the next Load reads it again.
	/// </summary>
	public virtual void Unload()
	{
		Database.Clear();
		DatabaseArray.Clear();
		IsLoaded = false;
		m_Loading = false;
		m_LoadProgress = 0f;
	}

	/// <summary>
	/// How far the load of this table is, from 0 to 1.
	/// </summary>
	public float GetLoadProgress()
	{
		return m_LoadProgress;
	}

	/// <summary>
	/// The row with this ID, or null. A missing ID is logged as a warning unless silent is true,
	/// for lookups where the ID may well belong to another table.
	/// </summary>
	public T GetData(string id, bool silent = false)
	{
		T data;
		if (id != null && Database.TryGetValue(id, out data))
		{
			return data;
		}

		if (!silent)
		{
			Debug.LogWarning("DataManager: no row '" + id + "' in " + FilePath);
		}
		return null;
	}

	/// <summary>
	/// The row at this position in file order, or null when the index is out of range.
	/// </summary>
	public T GetData(int index)
	{
		if (index < 0 || index >= DatabaseArray.Count)
		{
			return null;
		}
		return DatabaseArray[index];
	}

	public int GetDataCount()
	{
		return DatabaseArray.Count;
	}

	/// <summary>
	/// Every row in file order. This is the table's own list, not a copy.
	/// </summary>
	public List<T> GetDatabase()
	{
		return DatabaseArray;
	}

	public bool ContainsKey(string id)
	{
		return id != null && Database.ContainsKey(id);
	}

	/// <summary>
	/// Loads this table after the tables a reward can name, since rewards look their item up in
	/// each of them as the rows load.
	/// </summary>
	protected void AddRewardTableDependencies()
	{
		AddDependency(BadgeDataManager.Instance);
		AddDependency(PosterDataManager.Instance);
		AddDependency(TokenDataManager.Instance);
		AddDependency(CurrencyDataManager.Instance);
		AddDependency(GachaPoolDataManager.Instance);
		AddDependency(SkinDataManager.Instance);
	}

	/// <summary>
	/// Registers a table that must be loaded before this one.
	/// </summary>
	protected void AddDependency(IDataManager manager)
	{
		if (manager != null && !m_Dependencies.Contains(manager))
		{
			m_Dependencies.Add(manager);
		}
	}

	/// <summary>
	/// Builds one T per row object (T needs a public parameterless constructor; managers whose
	/// rows are grouped override this). Rows without an ID are kept in file order only.
	/// </summary>
	protected virtual void ParseRows(List<object> jlist)
	{
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}

			T data = Activator.CreateInstance<T>();
			data.Populate(dict);

			if (data.ID != null)
			{
				if (Database.ContainsKey(data.ID))
				{
					Debug.LogWarning("DataManager: row '" + data.ID + "' appears twice in " + FilePath + "; the first is kept by ID");
				}
				else
				{
					Database.Add(data.ID, data);
				}
			}
			DatabaseArray.Add(data);
		}
	}

	/// <summary>
	/// Runs once all rows of a load are parsed.
	/// </summary>
	protected virtual void PostLoad()
	{
	}
}
