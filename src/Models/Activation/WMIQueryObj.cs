/*
 * Holds a WMI class name, property list and optional trailing clause, and joins them into WQL
 * SELECT text through QueryString.
 */
using System.Management;
using System.Security.Cryptography;

namespace MusicApp.Models.Activation
{
    class WMIQueryObj
    {
        internal string Class { get; set; }
        internal string Property { get; set; }
        internal string AppendCustomQuery { get; set; }

        internal string QueryString
        {
            get
            {
                // A null or whitespace suffix is skipped, so Property "*" and Class "Win32_BIOS"
                // give "SELECT * FROM Win32_BIOS".
                if (string.IsNullOrWhiteSpace(AppendCustomQuery))
                {
                    return string.Format("SELECT {0} FROM {1}", Property, Class);
                }
                else
                {
                    return string.Format("SELECT {0} FROM {1} {2}", Property, Class, AppendCustomQuery);
                }
            }
        }
    }
}
