using System.Linq;
using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The local instance of WMI class "Win32_OperatingSystem".
    /// </summary>
    public class OperatingSystem
    {
        private readonly ManagementBaseObject _LateBoundObject;

        public OperatingSystem()
        {
            using (var objClass = new ManagementClass("Win32_OperatingSystem"))
            {
                _LateBoundObject = objClass.GetInstances().Cast<ManagementBaseObject>().First();
            }
        }

        /// <summary>
        /// The version number of the operating system, e.g. "10.0.19045".
        /// </summary>
        public string Version => (string)_LateBoundObject["Version"];
    }
}
