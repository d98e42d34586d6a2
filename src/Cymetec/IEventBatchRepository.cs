using System.Collections.Generic;

namespace Cymetec
{
	/// <summary>
	/// Keeps event batches until they have been posted, so a failed post or a quit does not lose
	/// them.
	/// </summary>
	public interface IEventBatchRepository
	{
		/// <summary>
		/// Stores the batch and returns the id to Get or Delete it by.
		/// </summary>
		string Persist(EventBatch batch);

		/// <summary>
		/// The stored batch with this id, serialized as it is posted, or null when it is missing or
		/// cannot be read.
		/// </summary>
		byte[] Get(string id);

		void Delete(string id);

		/// <summary>
		/// The ids of the stored batches (a snapshot, so batches may be deleted while it is walked).
		/// </summary>
		IEnumerable<string> PersistedBatches { get; }
	}
}
