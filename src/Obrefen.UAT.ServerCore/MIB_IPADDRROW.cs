/*
 * Mirrors a Windows IP Helper address table row; field order must match the native layout.
 */
namespace Obrefen.UAT.ServerCore
{
    public struct MIB_IPADDRROW
    {
        public uint dwAddr;
        public uint dwIndex;
        public uint dwMask;
        public uint dwBCastAddr;
        public uint dwReasmSize;
        public ushort unused1;
        public short wType;
    }
}
