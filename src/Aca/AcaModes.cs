/*
 * Holds a fixed set of ten GUIDs and exposes them, in order, through one public list. The GUIDs
 * differ only in the last digit of their first group, running 0 through 9.
 */
using System;
using System.Collections.Generic;

namespace MiteRia.Aca
{
    public class AcaModes
    {
        /// <summary>
        /// Each mode GUID is private, so KnownModesList is the only way other code reads these
        /// values.
        /// </summary>
        private static Guid AcaMode0 { get; } = new Guid("117BD140-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode1 { get; } = new Guid("117BD141-32B8-4C82-A5BF-2AECE1BF75BF");
        private static Guid AcaMode2 { get; } = new Guid("117BD142-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode3 { get; } = new Guid("117BD143-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode4 { get; } = new Guid("117BD144-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode5 { get; } = new Guid("117BD145-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode6 { get; } = new Guid("117BD146-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode7 { get; } = new Guid("117BD147-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode8 { get; } = new Guid("117BD148-32B8-4C82-A5BF-2AECE1BF75BF");

        private static Guid AcaMode9 { get; } = new Guid("117BD149-32B8-4C82-A5BF-2AECE1BF75BF");

        /// <summary>
        /// Entries appear in index order, so KnownModesList[3] equals AcaMode3. Static initializers
        /// run in textual order, so the GUID properties above are already set when this list is
        /// built. The list is mutable, so any caller can change it for every other user.
        /// </summary>
        public static List<Guid> KnownModesList { get; } = new List<Guid>
        {
            AcaMode0,
            AcaMode1,
            AcaMode2,
            AcaMode3,
            AcaMode4,
            AcaMode5,
            AcaMode6,
            AcaMode7,
            AcaMode8,
            AcaMode9,
        };
    }
}
