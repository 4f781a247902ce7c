// Stand-in for JsonFx.Json, handing on to the Newtonsoft.Json package. (Members are added as the
// game's callers need them.)
namespace JsonFx.Json
{
    public class JsonReader { }
    public class JsonWriter { }
}
