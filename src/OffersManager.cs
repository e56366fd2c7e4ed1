/*
 * Holds one offer's expiration time and exposes offer timing settings through a static
 * Configuration shared by every instance. UpdateConfiguration loads the offer duration from JSON,
 * and a value of zero or below falls back to 86400 seconds, which is one day.
 */
using System;

public sealed class OffersManager
{
	private class Configuration : ISerializeJSON<Configuration>
	{
		public const int MinimumDaysBetweenOffers = 2;

		private const int DefaultDurationInSeconds = 86400;

		private const string OfferDurationInSecondsKey = "offerDurationInSeconds";

		private int offerDurationInSeconds;

		public int OfferDurationInSeconds
		{
			get
			{
				return (this.offerDurationInSeconds > 0) ? this.offerDurationInSeconds : 86400;
			}
		}

		public void Deserialize(JSONObject jsonObject)
		{
			this.offerDurationInSeconds = (int)jsonObject.GetField("offerDurationInSeconds").n;
		}

		public JSONObject Serialize()
		{
			return this.SerializeDiff(null);
		}

		public JSONObject SerializeDiff(Configuration reference)
		{
			JSONObject jSONObject = new JSONObject();
			// The raw field is written, so an unset duration is written as 0 rather than as the
			// default.
			jSONObject.AddField("offerDurationInSeconds", this.offerDurationInSeconds);
			return jSONObject;
		}
	}

	private readonly DateTime expirationDateTime;

	private static readonly Configuration Config = new Configuration();

	public static int OfferDurationInSeconds
	{
		get
		{
			return Config.OfferDurationInSeconds;
		}
	}

	public static int MinimumSecondsBetweenOffers
	{
		get
		{
			// 172800 seconds equals the 2 days of MinimumDaysBetweenOffers, but it is a literal,
			// so changing that constant does not change this value.
			return 172800;
		}
	}

	public DateTime ExpirationDateTime
	{
		get
		{
			return this.expirationDateTime;
		}
	}

	public static void UpdateConfiguration(JSONObject configJson)
	{
		Config.Deserialize(configJson);
	}

	public static JSONObject SerializeConfiguration()
	{
		return Config.Serialize();
	}

	public OffersManager(DateTime expirationDateTime)
	{
		this.expirationDateTime = expirationDateTime;
	}
}
