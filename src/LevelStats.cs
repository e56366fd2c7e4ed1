/*
 * Counts how many sessions a level was played and the total seconds spent, and stores both as
 * JSON.
 */
using System.Globalization;


internal class LevelStats : ISerializeJSON<LevelStats>
{
    public int sessionCount;
    public long playtime;

    public LevelStats(int secondsPlayed)
    {
        this.sessionCount = 1;
        this.playtime = secondsPlayed;
    }

    public LevelStats()
    {
    }

    public void AddFlight(int secondsPlayed)
    {
        this.sessionCount++;
        this.playtime += secondsPlayed;
    }

    public void Deserialize(JSONObject jsonObject)
    {
        this.sessionCount = (int) jsonObject.GetField("sessionCount").n;
        // playtime is kept as a string and parsed with long.Parse, so the 64-bit total never
        // passes through the numeric n field.
        this.playtime = long.Parse(jsonObject.GetField("playtime").str);
    }

    public JSONObject Serialize()
    {
        return this.SerializeDiff(null);
    }

    public JSONObject SerializeDiff(LevelStats reference)
    {
        JSONObject jSONObject = new JSONObject();
        // Changes are detected through sessionCount only, because AddFlight always increments it
        // along with playtime. An unchanged record gives an empty object.
        if (reference == null || reference.sessionCount != this.sessionCount)
        {
            jSONObject.AddField("sessionCount", this.sessionCount);
            jSONObject.AddField("playtime", this.playtime.ToString(CultureInfo.InvariantCulture));
        }
        return jSONObject;
    }
}
