// Stand-in for Odin Inspector (Sirenix.OdinInspector, Sirenix.Serialization, Sirenix.Utilities).
// The game imports the namespaces; the attributes are inspector-only and do nothing. No type here
// may share a name with a UnityEngine.UI type (e.g. Button), as files import both.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string name = null)
        {
        }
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
