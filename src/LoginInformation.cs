/*
 * Carries the credentials for logging in with one platform account and serializes them into a JSON
 * login object. The token constructor stores the token as either a Facebook access token or a Play
 * Games Services token, depending on the platform id. The Game Center constructor keeps the friend
 * list and the verification signature instead.
 */
using System;
using System.Collections.Generic;

public class LoginInformation
{
	public readonly PlatformId platformId;

	public readonly string facebookAccessToken;

	public readonly IEnumerable<string> gameCenterFriendList;

	public readonly GameCenterVerificationSignature gameCenterSignature;

	public readonly string playGameServicesToken;

	/// <summary>
	/// For a platform that is neither Facebook nor Play Games Services, the token is discarded and
	/// both token fields stay null.
	/// </summary>
	public LoginInformation(PlatformId platformId, string token)
	{
		this.platformId = platformId;
		if (platformId.IsFacebook)
		{
			this.facebookAccessToken = token;
		}
		else if (platformId.IsPlayGameServices)
		{
			this.playGameServicesToken = token;
		}
	}

	public LoginInformation(PlatformId platformId, IEnumerable<string> gameCenterFriendList, GameCenterVerificationSignature gameCenterSignature)
	{
		this.platformId = platformId;
		this.gameCenterFriendList = gameCenterFriendList;
		this.gameCenterSignature = gameCenterSignature;
	}

	public JSONObject Serialize()
	{
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		jSONObject.AddField("type", this.platformId.platform + "Account");
		jSONObject.AddField("id", this.platformId.id);
		if (this.platformId.name.Length > 0)
		{
			jSONObject.AddField("name", this.platformId.name);
		}
		// Each credential is written only when it is non-null, so the output holds just what the
		// chosen constructor set. The name is left out when it is empty.
		if (this.facebookAccessToken != null)
		{
			jSONObject.AddField("accessToken", this.facebookAccessToken);
		}
		if (this.playGameServicesToken != null)
		{
			jSONObject.AddField("token", this.playGameServicesToken);
		}
		if (this.gameCenterFriendList != null)
		{
			JSONObject jSONObject2 = new JSONObject(JSONObject.Type.ARRAY);
			foreach (string current in this.gameCenterFriendList)
			{
				jSONObject2.Add(current);
			}
			jSONObject.AddField("friendIds", jSONObject2);
		}
		if (this.gameCenterSignature != null)
		{
			jSONObject.AddField("signature", this.gameCenterSignature.Serialize());
		}
		return jSONObject;
	}

	public override string ToString()
	{
		return this.platformId.ToString();
	}
}
