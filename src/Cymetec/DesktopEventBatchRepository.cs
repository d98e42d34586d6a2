using System;
using System.Collections.Generic;
using System.IO;
using Cymetec.Platform.MessagePack;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// Keeps each batch as a MessagePack file in an "analytics_batches" folder under the
	/// persistent data path, named by its id, so unsent batches survive a restart.
	/// </summary>
	public class DesktopEventBatchRepository : IEventBatchRepository
	{
		private const string BatchExtension = ".batch";

		private readonly string folder;

		public DesktopEventBatchRepository()
		{
			folder = Path.Combine(Application.persistentDataPath, "analytics_batches");
		}

		public string Persist(EventBatch batch)
		{
			Directory.CreateDirectory(folder);
			string id = Guid.NewGuid().ToString("N");
			File.WriteAllBytes(PathFor(id), batch.Serialize());
			return id;
		}

		/// <summary>
		/// Null when the file is missing or does not hold a batch.
		/// </summary>
		public byte[] Get(string id)
		{
			try
			{
				string path = PathFor(id);
				if (!File.Exists(path))
				{
					return null;
				}
				byte[] payload = File.ReadAllBytes(path);
				MsgPackSerializer.Deserialize<EventBatch>(payload);
				return payload;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Delete(string id)
		{
			string path = PathFor(id);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		public IEnumerable<string> PersistedBatches
		{
			get
			{
				List<string> ids = new List<string>();
				if (Directory.Exists(folder))
				{
					foreach (string path in Directory.GetFiles(folder, "*" + BatchExtension))
					{
						ids.Add(Path.GetFileNameWithoutExtension(path));
					}
				}
				return ids;
			}
		}

		private string PathFor(string id)
		{
			// Ids are the hex GUIDs made by Persist; any path characters are dropped so an id
			// cannot point outside the folder.
			return Path.Combine(folder, Path.GetFileName(id) + BatchExtension);
		}
	}
}
