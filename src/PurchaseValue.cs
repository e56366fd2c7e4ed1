/*
 * Holds what a purchase grants (coins, keys, wings and two flags) and converts it to and from
 * JSON. SerializeDiff writes only positive counts and true flags that differ from a reference, and
 * Serialize is the same with no reference.
 */
using UnityEngine;

public class PurchaseValue : ISerializeJSON<PurchaseValue>
{
	const string CoinsKey = "coins";
	const string KeysKey = "keys";
	const string WingsKey = "wings";
	const string CoinMultiplierKey = "coinMultiplier";
	const string WingsRefillKey = "wingsRefill";

	int coins;
	int keys;
	int wings;
	bool coinMultiplier;
	bool wingsRefill;

	public PurchaseValue()
	{
		
	}

	public PurchaseValue(int coins, int keys, int wings, bool coinMultiplier, bool wingsRefill)
	{
		this.coins = coins;
		this.keys = keys;
		this.wings = wings;
		this.coinMultiplier = coinMultiplier;
		this.wingsRefill = wingsRefill;
	}

	public void Deserialize(JSONObject jsonObject)
	{
		// The numeric fields are cast from the JSON number to int, which truncates any fraction.
		coins = (int) jsonObject.GetField(CoinsKey).n;
		keys = (int) jsonObject.GetField(KeysKey).n;
		wings = (int) jsonObject.GetField(WingsKey).n;
		coinMultiplier = jsonObject.GetField(CoinMultiplierKey).b;
		wingsRefill = jsonObject.GetField(WingsRefillKey).b;
	}

	public JSONObject Serialize()
	{
		// With no reference, every positive count and true flag is written.
		return SerializeDiff(null);
	}

	public JSONObject SerializeDiff(PurchaseValue reference)
	{
		var progression = new JSONObject();

		// A zero count is never written, even when the reference differs. For example, 5 coins
		// against a reference of 5 is omitted, and so is 0 coins against a reference of 3.
		if (coins > 0)
		{
			if (reference == null || reference.coins != coins)
			{
				progression.AddField(CoinsKey, coins);
			}
		}
		if (keys > 0)
		{
			if (reference == null || reference.keys != keys)
			{
				progression.AddField(KeysKey, keys);
			}
		}
		if (wings > 0)
		{
			if (reference == null || reference.wings != wings)
			{
				progression.AddField(WingsKey, wings);
			}
		}
		if (coinMultiplier)
		{
			if (reference == null || reference.coinMultiplier != coinMultiplier)
			{
				progression.AddField(CoinMultiplierKey, coinMultiplier);
			}
		}

		if (wingsRefill)
		{
			if (reference == null || reference.wingsRefill != wingsRefill)
			{
				progression.AddField(WingsRefillKey, wingsRefill);
			}
		}

		return progression;
	}
}
