using System;
using System.Collections.Generic;

// The upgrade levels bought for one bird, saved in the progress under the attribute names. Every level is written
// when there is no reference, so that an unlocked bird without upgrades is still saved.
public class BirdUpgrades : ISerializeJSON<BirdUpgrades>
{
	private readonly Dictionary<BirdAttribute, int> levels = new Dictionary<BirdAttribute, int>();

	public int GetLevel(BirdAttribute attribute)
	{
		int level;
		return levels.TryGetValue(attribute, out level) ? level : 0;
	}

	public void SetLevel(BirdAttribute attribute, int level)
	{
		levels[attribute] = level;
	}

	public void Deserialize(JSONObject jsonObject)
	{
		levels.Clear();
		foreach (BirdAttribute attribute in Enum.GetValues(typeof(BirdAttribute)))
		{
			if (jsonObject.HasField(attribute.ToString()))
			{
				levels[attribute] = (int)jsonObject.GetField(attribute.ToString()).n;
			}
		}
	}

	public JSONObject Serialize()
	{
		return SerializeDiff(null);
	}

	public JSONObject SerializeDiff(BirdUpgrades reference)
	{
		var json = new JSONObject(JSONObject.Type.OBJECT);
		foreach (BirdAttribute attribute in Enum.GetValues(typeof(BirdAttribute)))
		{
			if (reference == null || reference.GetLevel(attribute) != GetLevel(attribute))
			{
				json.AddField(attribute.ToString(), GetLevel(attribute));
			}
		}
		return json;
	}
}
