// Stand-in for Odin Inspector (Sirenix.OdinInspector, Sirenix.Serialization, Sirenix.Utilities).
// The code imports the namespaces only; one type in each is here to make it exist. No type here
// may share a name with a UnityEngine.UI type (e.g. Button), as files import both.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }
}

namespace Sirenix.Utilities
{
    // The tests import the namespace only.
    public static class StringExtensions
    {
    }
}
