/*
 * Native value type whose copy assignment passes both pointers to Module1.adh, which does all the
 * work.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std {
[NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
internal unsafe struct NativeCopyHelper {
    [SpecialName]
    public static void CopyAssign(NativeCopyHelper* target, NativeCopyHelper* source) {
        Module1.adh(target, source);
    }
}

}
