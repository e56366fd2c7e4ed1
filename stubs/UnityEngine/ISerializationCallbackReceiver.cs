// Stand-in for UnityEngine.ISerializationCallbackReceiver (the engine is not available here): OnAfterDeserialize runs on the copy Instantiate makes.
namespace UnityEngine
{
    /// <summary>
    /// Only OnAfterDeserialize here; Unity's interface also declares OnBeforeSerialize.
    /// </summary>
    public interface ISerializationCallbackReceiver
    {
        void OnAfterDeserialize();
    }
}
