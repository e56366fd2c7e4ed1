/// <summary>
/// Declares small shared contracts: cancellation, JSON serialization with an incremental flag or as
/// a diff against a reference, an enabled flag and a probability.
/// </summary>
public interface ICancellable
{
    void Cancel();
}

public interface ISerializable
{
    void Deserialize(JSONObject jsonObject, bool incremental);
    JSONObject Serialize(bool incremental);
}

public interface ISerializeJSON<T>
{
    void Deserialize(JSONObject jsonObject);
    JSONObject Serialize();
    JSONObject SerializeDiff(T reference);
}

public interface IToggleable
{
    bool Enabled { get; }
}

public interface IProbability
{
    float Probability { get; }
}
