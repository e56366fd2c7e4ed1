/*
 * Holds the five string values of a Game Center identity verification signature in read-only
 * fields that the constructor sets once. ToString renders them comma-separated in parentheses.
 * Serialize writes them as a JSON object, which LoginInformation.Serialize embeds under its
 * "signature" key.
 */
using JetBrains.Annotations;

[UsedImplicitly]
public class GameCenterVerificationSignature
{
	public readonly string certificateUrl;

	public readonly string signature;

	public readonly string salt;

	public readonly string timestamp;

	public readonly string bundleId;
	public GameCenterVerificationSignature(string certificateUrl, string signature, string salt, string timestamp, string bundleId)
	{
		this.certificateUrl = certificateUrl;
		this.signature = signature;
		this.salt = salt;
		this.timestamp = timestamp;
		this.bundleId = bundleId;
	}

	public override string ToString()
	{
		return "(" + this.certificateUrl + "," + this.signature + "," + this.salt + "," + this.timestamp + "," + this.bundleId + ")";
	}

	/// <summary>
	/// The keys match the field names exactly, and each value is added as it stands without any
	/// check.
	/// </summary>
	public JSONObject Serialize()
	{
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		jSONObject.AddField("certificateUrl", this.certificateUrl);
		jSONObject.AddField("signature", this.signature);
		jSONObject.AddField("salt", this.salt);
		jSONObject.AddField("timestamp", this.timestamp);
		jSONObject.AddField("bundleId", this.bundleId);
		return jSONObject;
	}
}
