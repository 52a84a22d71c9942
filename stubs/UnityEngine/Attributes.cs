// Stand-in for UnityEngine's script attributes (not the real engine): AddComponent honours DisallowMultipleComponent.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed partial class DisallowMultipleComponent : Attribute { }
}
