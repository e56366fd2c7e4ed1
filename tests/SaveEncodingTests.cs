/*
 * Round-trips a small progress object through JsonToBinary and BinaryToJson; the object holds a
 * number, a string with quotes and a nested array. It also checks that damaged blobs are refused
 * and that plain JSON files are refused when allowText is false. LoadTextOrBinaryJson reads plain
 * text or the binary form from a file, and only the binary form when allowText is false.
 */
using System.IO;
using Xunit;

// The save files (progress, friend scores, config cache) are JSON compressed and scrambled by SerializationUtils.
public class SaveEncodingTests
{
    static JSONObject Progress()
    {
        var progress = new JSONObject(JSONObject.Type.OBJECT);
        progress.AddField("coins", 1250);
        progress.AddField("name", "Franky \"the\" bird");
        var levels = new JSONObject(JSONObject.Type.ARRAY);
        levels.Add(new JSONObject("{\"level\":\"Tropic\",\"score\":-10}"));
        progress.AddField("bestFlights", levels);
        return progress;
    }

    [Fact]
    public void SaveBlobGivesBackTheSameJson()
    {
        byte[] blob = SerializationUtils.JsonToBinary(Progress());

        // The blob does not begin with the JSON's opening brace, so it is not stored as plain
        // text.
        Assert.NotEqual((byte)'{', blob[0]);
        Assert.Equal(Progress().ToString(), SerializationUtils.BinaryToJson(blob).ToString());
        Assert.Equal(1250, (int)SerializationUtils.BinaryToJson(SerializationUtils.JsonToBinary(Progress())).GetField("coins").n);
    }

    [Fact]
    public void CorruptedBlobAndPlainTextProgressAreRefused()
    {
        byte[] blob = SerializationUtils.JsonToBinary(Progress());
        // Flipping bits in one middle byte must make decoding return a null JSON instead of
        // altered data.
        blob[blob.Length / 2] ^= 0x5a;
        Assert.True(SerializationUtils.BinaryToJson(blob).IsNull);

        string path = Path.Combine(Path.GetTempPath(), "save-encoding-test.json");
        File.WriteAllText(path, Progress().ToString());
        // The same plain text file is refused with allowText set to false but read by the call
        // that leaves the default.
        Assert.True(SerializationUtils.LoadTextOrBinaryJson(path, allowText: false).IsNull);
        Assert.Equal(Progress().ToString(), SerializationUtils.LoadTextOrBinaryJson(path).ToString());
        File.WriteAllBytes(path, SerializationUtils.JsonToBinary(Progress()));
        Assert.Equal(Progress().ToString(), SerializationUtils.LoadTextOrBinaryJson(path, allowText: false).ToString());
        File.Delete(path);
    }
}
