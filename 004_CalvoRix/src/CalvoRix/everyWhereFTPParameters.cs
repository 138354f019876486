using System;
using System.Collections.Generic;

namespace CalvoRix
{
    /// <summary>A synchronized directory.</summary>
    public sealed class evWSynchoDirectory
    {
        /// <summary>A PC ID.</summary>
        public int pcID = 0;
        /// <summary>A local directory.</summary>
        public string dir = string.Empty;
        /// <summary>Default constructor.</summary>
        public evWSynchoDirectory() { }
    }

    /// <summary>Options for FTP upload with Web Service client.</summary>
    public sealed class everyWhereFTPParameters
    {
        /// <summary>If true, activate FTP feature.</summary>
        public bool ActivateFTP = false;
        /// <summary>FTP server host name.</summary>
        public string ServerName = string.Empty;
        /// <summary>FTP root directory.</summary>
        public string FTPRoot = string.Empty;
        /// <summary>FTP user name.</summary>
        public string userName = string.Empty;
        /// <summary>FTP password.</summary>
        public string userPassword = string.Empty;
        /// <summary>If true, FTP PASV mode.</summary>
        public bool PASVMode = true;
        /// <summary>Speed limit for FTP.</summary>
        public int speedLimit = 0;
        /// <summary>Proxy name.</summary>
        public string proxyName = string.Empty;
        /// <summary>If true, use ChilKat.</summary>
        public bool VarU = false;
        /// <summary>ChilKat identifier.</summary>
        public string ExtraSettingZero = string.Empty;
        /// <summary>ChilKat licence.</summary>
        public string ExtraSettingOne = string.Empty;
        /// <summary>Day 1.</summary>
        public int DelayOne = 0;
        /// <summary>Frequency 1.</summary>
        public int FlagOne = 0;
        /// <summary>Day 2.</summary>
        public int DelayTwo = 0;
        /// <summary>Frequency 2. </summary>
        public int FlagTwo = 0;
        /// <summary>If true, activate HTTP / HTTPS transfer.</summary>
        public bool ActivateHTTP = false;
        /// <summary>If true, use ChilKat analyzer with http.</summary>
        public bool chilkatMode = false;
        /// <summary>If true, validate HTTPS certificate.</summary>
        public bool httpsValidation = false;
        /// <summary>If true, everywhereFTP is activated.</summary>
        public bool activated = false;
        /// <summary>Unique identifier GUID.</summary>
        public string changeDate = string.Empty;
        /// <summary>HTTP certificate.</summary>
        public string newCertif = string.Empty;
        /// <summary>NTFS user name.</summary>
        public string newNTFSUser = string.Empty;
        /// <summary>NTFS password.</summary>
        public string newNTFSPassword = string.Empty;
        /// <summary>Default parameters for evWLevelParameter's.</summary>
        public evWLevelParameter evWDefaultParameters = new evWLevelParameter();
        /// <summary>An evWLevelParameter.</summary>
        public List<evWLevelParameter> evWLevelParameters =
            new List<evWLevelParameter>();
        /// <summary>A list of synchronized directories.</summary>
        public List<evWSynchoDirectory> evWSynchoDirectories =
            new List<evWSynchoDirectory>();

        /// <summary>If true, upload tvFTP tasks</summary>
        public bool uploadMD5 = false;
        /// <summary>If true, medias are downloaded.</summary>
        public bool downloadFromMedias = false;

        /// <summary>Default constructor.</summary>
        public everyWhereFTPParameters() { }

        /// <summary>Build default parameters.</summary>
        public evWLevelParameter CopyDefaultSchedule()
        {
            // Returns a fresh object rather than evWDefaultParameters itself, so editing the copy
            // never alters the defaults. Only the schedule fields are copied; any other member of
            // evWLevelParameter keeps its constructor value.
            evWLevelParameter e = new evWLevelParameter();
            e.uploadTime1 = evWDefaultParameters.uploadTime1;
            e.uploadTime2 = evWDefaultParameters.uploadTime2;
            e.uploadTime3 = evWDefaultParameters.uploadTime3;
            e.uploadTime4 = evWDefaultParameters.uploadTime4;
            e.uploadEvery = evWDefaultParameters.uploadEvery;
            e.uploadEveryFrom = evWDefaultParameters.uploadEveryFrom;
            e.uploadEveryTo = evWDefaultParameters.uploadEveryTo;
            e.uploadForbid = evWDefaultParameters.uploadForbid;
            e.daysNumber = evWDefaultParameters.daysNumber;
            e.doNotBreakCycle = evWDefaultParameters.doNotBreakCycle;
            return e;
        }

        /// <summary>If true, parameters are default ones.</summary>
        /// <param name="i">Index in the list.</param>
        public bool MatchesDefault(int i)
        {
            // Throws ArgumentOutOfRangeException when i is outside 0..Count-1; callers must pass a
            // valid index.
            evWLevelParameter e = evWLevelParameters[i];
            // Ten fields are compared one by one and the first mismatch returns false, so a level
            // is a duplicate only when every schedule field equals the default. Any field added to
            // evWLevelParameter must be added here and in CopyDefaultSchedule, or such levels
            // would be pruned despite differing.
            bool f = evWDefaultParameters.uploadTime1 == e.uploadTime1;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadTime2 == e.uploadTime2;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadTime3 == e.uploadTime3;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadTime4 == e.uploadTime4;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadEvery == e.uploadEvery;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadEveryFrom == e.uploadEveryFrom;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadEveryTo == e.uploadEveryTo;
            if (!f) { return false; }
            f = evWDefaultParameters.uploadForbid == e.uploadForbid;
            if (!f) { return false; }
            f = evWDefaultParameters.daysNumber == e.daysNumber;
            if (!f) { return false; }
            f = evWDefaultParameters.doNotBreakCycle == e.doNotBreakCycle;
            if (!f) { return false; }
            return true;
        }

        /// <summary>Remove all default parameters in the list.</summary>
        public void RemoveDefaultLevels()
        {
            // An empty list skips the loop; the loop alone would also handle zero entries, since
            // it starts at -1.
            if (evWLevelParameters.Count > 0)
            {
                int i;
                // Walks backwards so RemoveAt never shifts an element that has not been checked
                // yet. With 3 levels where 0 and 1 match the default, removing 1 then 0 leaves the
                // original level 2 at index 0; a forward walk would skip the element moved into a
                // freed slot.
                for (i = evWLevelParameters.Count - 1; i >= 0; i--)
                {
                    if (MatchesDefault(i))
                    {
                        // Removed levels fall back to evWDefaultParameters, so the schedule a user
                        // sees does not change.
                        evWLevelParameters.RemoveAt(i);
                    }
                }
            }
        }
    }
}
