using System.Linq;
using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The local instance of WMI class "Win32_ComputerSystem"; <see cref="ComputerSystemExtension"/> reads its properties.
    /// </summary>
    public class ComputerSystem
    {
        public ComputerSystem()
        {
            using (var objClass = new ManagementClass("Win32_ComputerSystem"))
            {
                LateBoundObject = objClass.GetInstances().Cast<ManagementBaseObject>().First();
            }
        }

        /// <summary>
        /// The WMI object whose properties are read by name.
        /// </summary>
        public ManagementBaseObject LateBoundObject { get; }

        /// <summary>
        /// The values of "PowerManagementCapabilities", as <see cref="ComputerSystemExtension.GetPowerManagementCapabilities"/> describes them.
        /// </summary>
        public enum PowerManagementCapabilitiesValues
        {
            Unknown = 0,
            NotSupported = 1,
            Disabled = 2,
            Enabled = 3,
            PowerSavingModesEnteredAutomatically = 4,
            PowerStateSettable = 5,
            PowerCyclingSupported = 6,
            TimedPowerOnSupported = 7,
        }
    }
}
