/*
 * Exposes the running assembly's version as a three-part major.minor.build string.
 */
namespace CtrlCompSSR.COMMUN
{
    using System.Reflection;

    public class OConfig
    {
        public static string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
        }
    }
}
