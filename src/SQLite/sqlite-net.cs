/*
 * Holds the flag sets for opening a SQLite connection and for creating tables. Both enums are
 * [Flags], so their values are combined bitwise.
 */
#define USE_CSHARP_SQLITE
#define USE_NEW_REFLECTION_API

using System;

namespace SQLite
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        /// <summary>
        /// AllImplicit is ImplicitPK | ImplicitIndex, so 1 | 2 = 3.
        /// </summary>
        AllImplicit = 3,

        AutoIncPK = 4
    }
}
