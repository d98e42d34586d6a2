using System;
using System.Collections.Generic;

namespace Cymetec
{
	/// <summary>
	/// Keeps batches in memory only, for platforms without a place to store them: they are lost
	/// when the program ends. Safe to use from the background worker and the main thread.
	/// </summary>
	public class VolatileMemoryBatchRepository : IEventBatchRepository
	{
		private readonly Dictionary<string, EventBatch> batches = new Dictionary<string, EventBatch>();

		public string Persist(EventBatch batch)
		{
			string id = Guid.NewGuid().ToString("N");
			lock (batches)
			{
				batches[id] = batch.Clone();
			}
			return id;
		}

		public byte[] Get(string id)
		{
			lock (batches)
			{
				EventBatch batch;
				return batches.TryGetValue(id, out batch) ? batch.Serialize() : null;
			}
		}

		public void Delete(string id)
		{
			lock (batches)
			{
				batches.Remove(id);
			}
		}

		public IEnumerable<string> PersistedBatches
		{
			get
			{
				lock (batches)
				{
					return new List<string>(batches.Keys);
				}
			}
		}
	}
}
