/*
 * Native value type whose move assignment passes both pointers to Module1.zh, which does all the
 * work.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std {
[NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
internal struct NativeMoveHelper {
    [SpecialName]
    public static unsafe void MoveAssign(NativeMoveHelper* target, NativeMoveHelper* source) {
        Module1.zh(target, source);
    }
}

}
