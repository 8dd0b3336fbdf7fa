/*
 * Native IP address table header: an entry count, then rows.
 */
namespace Obrefen.UAT.ServerCore
{
    using System.Runtime.InteropServices;
    

    public struct MIB_IPADDRTABLE
    {
        public uint dwNumEntries;

        /// <summary>
        /// Marshalling copies only one row here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MIB_IPADDRROW[] table;
    }
}
