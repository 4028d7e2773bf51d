/*
 * Native value type whose AssignFrom has an empty body and changes nothing.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace StandardCpp;

[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct CppValue
{
    [SpecialName]
    public static unsafe void AssignFrom(CppValue* target, CppValue* source)
    {
    }
}
