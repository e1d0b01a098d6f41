/*
 * Holds only string constants naming sectors, keys, comment masks and timing-error categories. The
 * class has no state or methods. Each value is a const, so the compiler copies it into every
 * caller, and callers in other assemblies keep the old text until they are rebuilt.
 */
namespace Jalvador.ProfilesLib.Logic
{
    /// <summary>
    /// Constants that are specific to profile files
    /// </summary>
    public static class SectorTags
    {
        /// <summary>
        /// The start and stop markers both contain this text, so a substring search for it alone
        /// matches either marker line.
        /// </summary>
        public const string CamGenSector = "CamGen Sector";
        public const string StartCamGenSector = "Start CamGen Sector";
        public const string StopCamGenSector = "Stop CamGen Sector";

        //Version 1.3
        public const string ProfileName = "ProfileName";
        /// <summary>
        /// The key text is just ID, not the constant's name.
        /// </summary>
        public const string ProfileID = "ID";
        public const string ProgrammingLanguage = "ProgrammingLanguage";
        public const string ProfileClass = "ProfileClass";
        public const string OutputType = "OutputType";

        public const string MoveType = "MoveType";
        /// <summary>
        /// Differs from TABLESTART only in letter case; an ordinal comparison tells them apart, but
        /// a case-insensitive one does not.
        /// </summary>
        public const string TableStart = "TableStart";
        public const string TableLength = "TableLength";
        public const string MoveDistance = "MoveDistance";
        public const string ExcitationDistance = "ExcitationDistance";
        public const string BaseDistance = "BaseDistance";

        //Max On Point - Version 2.0
        public const string LeadIn = "LeadIn%";
        /// <summary>
        /// Like LeadIn, these keys end in a percent sign that is part of the text to match.
        /// </summary>
        public const string LeadOut = "LeadOut%";
        public const string IdleIn = "IdleIn%";
        public const string IdleOut = "IdleOut%";

        //Acceleration Ramps - Version 3.0
        public const string LeadInSpeedSet = "LeadInSpeedSet";
        public const string LeadInAccelSet = "LeadInAccelSet";
        public const string LeadOutSpeedSet = "LeadOutSpeedSet";
        public const string LeadOutAccelSet = "LeadOutAccelSet";

        //Cam Segment Selection - Version 3.0
        public const string Segment = "Segment";
        public const string MinLogicalX = "MinLogicalX";
        public const string MaxLogicalX = "MaxLogicalX";

        //CamLink Information - Version 4.0
        public const string CamLinkInput = "CamLinkInput";
        public const string FixedStart = "FixedStart";
        public const string PreviousID = "PreviousID";
        public const string StartInfo = "StartInfo";
        //AXIS_IN is supported through this entry
        public const string MoveAxis = "MoveAxis";
        public const string LinkDistance = "LinkDistance";
        public const string LinkSpeed = "LinkSpeed";
        public const string LinkAxis = "LinkAxis";
        public const string LinkOptions = "LinkOptions";
        public const string LinkRepeat = "LinkRepeat";
        public const string LinkStartPos = "LinkStartPos";

        // Mask names for comment parsing
        public const string SetTheVariables = "set the variables";
        /// <summary>
        /// Both mask phrases are lower-case and contain spaces, unlike the key constants.
        /// </summary>
        public const string StoreTheTablePoints = "store the table points";

        //Timing errors - Version 4.3
        //Category names for timing errors
        public const string POINTS = "points";
        public const string PAIRS = "pairs";

        //Version 1.7
        public const string TABLESTART = "tablestart";

    }
}
