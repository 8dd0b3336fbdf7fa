/*
 * Windows XP service pack levels, with OtherOS for any other system.
 */
namespace Obrefen.UAT.ServerCore
{

    public enum XP_SERVICE_PACK
    {
        Nothing,
        ServicePack1,
        ServicePack2,
        ServicePackAbove2,
        OtherOS
    }
}
