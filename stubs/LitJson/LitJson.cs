// Stand-ins for LitJson's writer and wrapper interface (the library is not available here): the types only, named by the delegates in src/LitJson.
namespace LitJson
{
    public class JsonWriter
    {
    }

    public interface IJsonWrapper
    {
    }
}
