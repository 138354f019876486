using System;

namespace CalvoRix
{
    /// <summary>Upload schedule of a level for everywhereFTP.</summary>
    public sealed class evWLevelParameter
    {
        /// <summary>Upload time 1.</summary>
        public string uploadTime1 = string.Empty;
        /// <summary>Upload time 2.</summary>
        public string uploadTime2 = string.Empty;
        /// <summary>Upload time 3.</summary>
        public string uploadTime3 = string.Empty;
        /// <summary>Upload time 4.</summary>
        public string uploadTime4 = string.Empty;
        /// <summary>Upload every so many minutes.</summary>
        public int uploadEvery = 0;
        /// <summary>Start of the periodic uploads.</summary>
        public string uploadEveryFrom = string.Empty;
        /// <summary>End of the periodic uploads.</summary>
        public string uploadEveryTo = string.Empty;
        /// <summary>If true, uploads are forbidden.</summary>
        public bool uploadForbid = false;
        /// <summary>Number of days.</summary>
        public int daysNumber = 0;
        /// <summary>If true, an upload cycle is not broken.</summary>
        public bool doNotBreakCycle = false;
        /// <summary>Default constructor.</summary>
        public evWLevelParameter() { }
    }
}
