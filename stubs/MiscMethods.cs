// Stand-in: MiscMethods.FormatSejNum is the code's table of hidden strings. This stand-in
// decodes nothing: it returns the number it is given, as text.
namespace QUATEVIA.API.PP.SSR
{
    /// <summary>
    /// Stand-in for the table of hidden strings; returns the number as text.
    /// </summary>
    internal static class MiscMethods
    {
        internal static string FormatSejNum(int iNum)
        {
            return iNum.ToString();
        }
    }
}
