/*
 * Declares System.Runtime.CompilerServices.ExtensionAttribute, which the C# compiler applies to
 * extension methods.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Assembly|AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute {}
}
