/*
 * Classifies printer models; values start at 1, so 0 matches no member.
 */
namespace Obrefen.UAT.ServerCore
{
    internal enum PRINTER_MODEL_TYPE
    {
        SupportedModel = 1,
        UnSupportedModel,
        NewModel
    }
}
