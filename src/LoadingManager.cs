using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Loads every data table in the build, one per frame, when it starts, and reports the progress
/// the connect screen shows. The tables are the classes that implement IDataManager and declare a
/// static Instance; they load in the ordinal order of their class names (so GemModSpawnDataManager
/// comes before its _1 and _2 difficulties), each after the tables it depends on.
/// </summary>
public class LoadingManager : Singleton<LoadingManager>
{
	private struct Table
	{
		public IDataManager Manager;
		public string FileName;
	}

	private List<Table> m_Tables;

	private Coroutine m_LoadRoutine;

	private IDataManager m_CurrentTable;

	private int m_DotCount;

	/// <summary>
	/// File name of the table being loaded, e.g. db_Gem.json; empty when none is.
	/// </summary>
	public string CurrentLoadingJson { get; private set; }

	/// <summary>
	/// One to three dots, one more for each table loaded, so the loading text moves.
	/// </summary>
	public string CurrentJsonProgressDotCount
	{
		get { return new string('.', m_DotCount + 1); }
	}

	/// <summary>
	/// Tables loaded so far.
	/// </summary>
	public int currentLoadProgress { get; private set; }

	/// <summary>
	/// Tables to load in all; 0 until loading starts.
	/// </summary>
	public int totalLoadProgress { get; private set; }

	/// <summary>
	/// True while tables are loading.
	/// </summary>
	public bool isBusy { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		CurrentLoadingJson = string.Empty;
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		m_LoadRoutine = StartCoroutine(LoadAll());
	}

	/// <summary>
	/// How far the table being loaded is, from 0 to 1; 0 when none is.
	/// </summary>
	public float GetLoadProgress()
	{
		return m_CurrentTable != null ? m_CurrentTable.GetLoadProgress() : 0f;
	}

	/// <summary>
	/// Stops any load in progress and empties every table, as before the game restarts.
	/// </summary>
	public void UnloadAll()
	{
		if (m_LoadRoutine != null)
		{
			StopCoroutine(m_LoadRoutine);
			m_LoadRoutine = null;
		}

		foreach (Table table in GetTables())
		{
			table.Manager.Unload();
		}

		m_CurrentTable = null;
		CurrentLoadingJson = string.Empty;
		m_DotCount = 0;
		currentLoadProgress = 0;
		totalLoadProgress = 0;
		isBusy = false;
	}

	private IEnumerator LoadAll()
	{
		isBusy = true;
		List<Table> tables = GetTables();
		totalLoadProgress = tables.Count;
		currentLoadProgress = 0;

		foreach (Table table in tables)
		{
			m_CurrentTable = table.Manager;
			CurrentLoadingJson = table.FileName;
			// A table that throws is logged and passed over, so the others still load.
			IEnumerator load = table.Manager.Load();
			while (true)
			{
				object step;
				try
				{
					if (!load.MoveNext())
					{
						break;
					}
					step = load.Current;
				}
				catch (Exception e)
				{
					Debug.LogError("LoadingManager: loading " + table.FileName + " failed: " + e);
					break;
				}
				yield return step;
			}
			currentLoadProgress++;
			m_DotCount = (m_DotCount + 1) % 3;
			yield return null;
		}

		m_CurrentTable = null;
		CurrentLoadingJson = string.Empty;
		isBusy = false;
		m_LoadRoutine = null;
	}

	/// <summary>
	/// Finds the tables once: each class implementing IDataManager that declares its own public
	/// static Instance, with the file name of its FilePath.
	/// </summary>
	private List<Table> GetTables()
	{
		if (m_Tables != null)
		{
			return m_Tables;
		}

		List<Type> types = new List<Type>();
		foreach (Type type in typeof(LoadingManager).Assembly.GetTypes())
		{
			if (typeof(IDataManager).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters)
			{
				types.Add(type);
			}
		}
		types.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

		m_Tables = new List<Table>();
		foreach (Type type in types)
		{
			PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
			if (instance == null)
			{
				continue;
			}

			IDataManager manager = null;
			try
			{
				manager = instance.GetValue(null, null) as IDataManager;
			}
			catch (Exception e)
			{
				Debug.LogError("LoadingManager: " + type.Name + ".Instance failed: " + e);
			}
			if (manager == null)
			{
				continue;
			}

			PropertyInfo filePath = type.GetProperty("FilePath", BindingFlags.Public | BindingFlags.Instance);
			string path = filePath != null ? filePath.GetValue(manager, null) as string : null;
			// A manager with no table file (its rows come from the server) is not a table to load.
			if (filePath != null && string.IsNullOrEmpty(path))
			{
				continue;
			}

			Table table = new Table();
			table.Manager = manager;
			table.FileName = string.IsNullOrEmpty(path) ? type.Name : Path.GetFileName(path);
			m_Tables.Add(table);
		}
		return m_Tables;
	}
}
