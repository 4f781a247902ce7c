// Stand-in for Odin Inspector (Sirenix.OdinInspector): editor attributes, which do nothing at run
// time, and ValueDropdownList. (Members are added as the game's callers need them.)
namespace Sirenix.OdinInspector
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class ShowInInspectorAttribute : System.Attribute { }
}
namespace Sirenix.Serialization { public static class SerializationStandIn { } }
