/*
 * Reads hardware identifiers of the local machine: processor ID, baseboard serial, total cache
 * size and IP-enabled adapters' MAC addresses through WMI queries, and a volume serial number
 * through the Windows GetVolumeInformation function. The WMI methods catch every exception and
 * return what they had gathered before it, so an empty string, "0" or a short list means the value
 * could not be fully read. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace GALVATRA.ShotAnalyzer.BLL.Registration
{
    class Win32
    {
        /// <summary>
        /// Gets the Id of the current processor.
        /// </summary>
        /// <returns></returns>
        public static string GetProcessorID()
        {
            string CPUID = "";



            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                ManagementObjectCollection Collection = Searcher.Get();
                // Only the first processor that reports a ProcessorId is used; any further
                // processors are ignored.
                foreach (ManagementObject MO in Collection)
                {
                    if (MO["ProcessorId"] != null)
                    {
                        CPUID = MO["ProcessorId"].ToString();
                        break;
                    }
                }
            }
            catch
            {
                //nothing to do
            }

            return CPUID;
        }

        /// <summary>
        /// Gets the id of the mainboard.
        /// </summary>
        /// <returns></returns>
        public static string GetMainBoardID()
        {
            string serial = "";
            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                ManagementObjectCollection Collection = Searcher.Get();
                foreach (ManagementObject MO in Collection)
                {
                    // The first baseboard with a non-null SerialNumber wins, and the result stays
                    // empty when none has one.
                    if (MO["SerialNumber"] != null)
                    {
                        serial = MO["SerialNumber"].ToString();
                        break;
                    }
                }
            }
            catch
            {
                //nothing to do
            }
            return serial;
        }

        /// <summary>
        /// Gets the cache size of all caches in the processor.
        /// </summary>
        /// <returns>The whole cache size in kB</returns>
        public static string GetCacheSize()
        {
            // Sums InstalledSize over every cache entry, e.g. entries of 256 and 4096 give "4352".
            int cachesize = 0;
            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_CacheMemory");
                ManagementObjectCollection Collection = Searcher.Get();
                foreach (ManagementObject MO in Collection)
                {
                    // A null or non-numeric InstalledSize throws here and ends the loop, so the
                    // result is the sum of the entries read before it.
                    cachesize += int.Parse(MO["InstalledSize"].ToString());
                }
            }
            catch
            {
                //nothing to do
            }
            return cachesize.ToString();
        }

        /// <summary>
        /// Gets the MAC-Addresse of all ethernet adapters.
        /// </summary>
        /// <returns>List<string> with all MAC addresses</returns>
        public static List<string> GetNetworkID()
        {
            List<string> macList = new List<string>();
            try
            {
                // Adapters without IP enabled are left out of the list.
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                ManagementObjectCollection Collection = Searcher.Get();
                foreach (ManagementObject MO in Collection)
                {
                    // An adapter with a null MACAddress throws and ends the loop, leaving only the
                    // addresses collected up to that point.
                    macList.Add(MO["MACAddress"].ToString());
                }
            }
            catch
            {
                //nothing to do
            }

            return macList;
        }


        /// <summary>
        /// Expects a bare drive letter such as "C", to which ":\\" is appended to form the root
        /// path "C:\\"; a value like "C:" would become "C::\\".
        /// </summary>
        public static string GetVolumeSerial(string strDriveLetter)
        {

            uint serNum = 0, maxCompLength = 0;
            StringBuilder VolLabel = new StringBuilder(256);
            UInt32 VolFlags = new uint();
            StringBuilder FSName = new StringBuilder(256);


            strDriveLetter += ":\\";

            // The boolean result is not used, so if the call does not fill the serial it stays at
            // its initial 0 and "0" is returned.
            NativeMethods.GetVolumeInformation(strDriveLetter, VolLabel, VolLabel.Capacity, out serNum, out maxCompLength, out VolFlags, FSName, FSName.Capacity);

            // The serial is returned as an unsigned decimal string, e.g. 0x1234ABCD becomes
            // "305441741".
            return Convert.ToString(serNum);
        }

        internal static class NativeMethods
        {
            #region Additional Methods

            [DllImport("Kernel32")]
            internal static extern void GetSystemInfo(SYSTEM_INFO Info);

            /// <summary>
            /// CharSet.Unicode selects the wide-character form, and the two buffer sizes are passed
            /// as the StringBuilders' 256-character capacity.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            internal static extern bool GetVolumeInformation(
                string PathName,
                StringBuilder VolumeNameBuffer,
                int VolumeNameSize,
                out uint VolumeSerialNumber,
                out uint MaximumComponentLength,
                out uint FileSystemFlags,
                StringBuilder FileSystemNameBuffer,
                int FileSystemNameSize);
            #endregion

            #region Additional Structures
            /// <summary>
            /// Sequential layout keeps the fields in declared order when the object is marshalled
            /// to native code.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal class SYSTEM_INFO
            {
                public int ProcessorArchitecture;
                public int Reserved;
                public int PageSize;
                public int MinAppAddress;
                public int MaxAppAddress;
                public int ActiveProcMask;
                public int NumberOfProcessor;
                public int ProcessorType;
                public int ProcessorLevel;
                public int ProcessorRevision;
                public int AllocGranulirity;
            }
            #endregion
        }
    }
}
