/*
 * Keeps a set of distinct integer key indices and converts it to and from a JSON array of numbers
 * through SerializationUtils. Its diff form lists only the indices that are absent from a
 * reference set.
 */
using System.Collections.Generic;

public class KeySet : ISerializeJSON<KeySet>
{
	private readonly HashSet<int> keys = new HashSet<int>();

	public IEnumerable<int> KeyIndices
	{
		get
		{
			return this.keys;
		}
	}

	public KeySet()
	{
	}

	public KeySet(int id)
	{
		this.keys.Add(id);
	}

	/// <summary>
	/// Returns 1 when the index is newly added and 0 when it is already present. RemoveKey mirrors
	/// this and returns 1 only when something was removed.
	/// </summary>
	public int AddKey(int keyId)
	{
		bool result = this.keys.Add(keyId);
		return (!result) ? 0 : 1;
	}

	public int RemoveKey(int keyId)
	{
		bool result = this.keys.Remove(keyId);
		return (!result) ? 0 : 1;
	}

	public void Deserialize(JSONObject jsonObject)
	{
		SerializationUtils.DeserializeToSet(jsonObject, this.keys, (JSONObject elem) => (int)elem.n);
	}

	public JSONObject Serialize()
	{
		return this.SerializeDiff(null);
	}

	/// <summary>
	/// Only additions are emitted: with this set {1, 2, 3} and reference {2}, the result is [1, 3].
	/// Indices removed since the reference do not appear.
	/// </summary>
	public JSONObject SerializeDiff(KeySet reference)
	{
		return SerializationUtils.SerializeDiffFromSet(this.keys, (reference == null) ? null : reference.keys, (int keyId) => new JSONObject(keyId));
	}
}
