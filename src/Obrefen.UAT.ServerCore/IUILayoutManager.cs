/*
 * Contract for storing named UI layouts as strings per language code: list names, get, save and
 * delete.
 */
namespace Obrefen.UAT.ServerCore
{
    public interface IUILayoutManager
    {
        int GetAllLayoutNames(string lngCode, out string[] layoutNames, out int size);
        int GetLayout(string lngCode, string layoutName, out string layout);
        int SaveLayout(string lngCode, string layoutName, string layout);
        int DeleteLayout(string lngCode, string layoutName);
    }
}
