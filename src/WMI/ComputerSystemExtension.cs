using System;
using System.ComponentModel;
using System.Management;
namespace Torritix.Obviria.FrameworkCore.WMI {
    ///<summary>
    ///<para>Extended class for WMI class "ComputerSystem"</para>
    ///</summary>
    public static class ComputerSystemExtension {
        
        /// <summary>
        /// <para>Property: PowerManagementCapabilitiesVals</para>
        /// <para>Description: Indicates the specific power-related capabilities of a computer system and its associated 
        /// running operating system. The values, 0="Unknown", 1="Not Supported", and 2="Disabled" are self-explanatory. 
        /// The value, 3="Enabled" indicates that the power management features are currently enabled but the exact feature set is unknown or the information is unavailable. 
        /// "Power Saving Modes Entered Automatically" (4) describes that a system can change its power state based on usage or other criteria. 
        /// "Power State Settable" (5) indicates that the SetPowerState method is supported. 
        /// "Power Cycling Supported" (6) indicates that the SetPowerState method can be invoked with the PowerState parameter set to 5 ("Power Cycle"). 
        /// "Timed Power On Supported" (7) indicates that the SetPowerState method can be invoked with the PowerState parameter set to 5 ("Power Cycle") and the Time parameter set to a specific date and time, 
        /// or interval, for power-on.</para>
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Indicates the specific power-related capabilities of a computer system and its associated running operating system. "+
                "The values, 0=\"Unknown\", 1=\"Not Supported\", and 2=\"Disabled\" are self-explanatory. The value, 3=\"Enabled\" "+
                "indicates that the power management features are currently enabled but the exact feature set is unknown or the "+
                "information is unavailable. \"Power Saving Modes Entered Automatically\" (4) describes that a system can change "+
                "its power state based on usage or other criteria. \"Power State Settable\" (5) indicates that the SetPowerState "+
                "method is supported. \"Power Cycling Supported\" (6) indicates that the SetPowerState method can be invoked with "+
                "the PowerState parameter set to 5 (\"Power Cycle\"). \"Timed Power On Supported\" (7) indicates that the "+
                "SetPowerState method can be invoked with the PowerState parameter set to 5 (\"Power Cycle\") and the Time parameter "+
                "set to a specific date and time, or interval, for power-on.")]
        public static ComputerSystem.PowerManagementCapabilitiesValues [] GetPowerManagementCapabilities(this ComputerSystem objThis) {
            // The WMI property is read by name as a late-bound value, so its array is untyped; a
            // missing property value comes back as null rather than an empty array.
            System.Array result = (System.Array)objThis.LateBoundObject["PowerManagementCapabilities"];
            // Null is passed on unchanged so callers can tell "not reported" apart from an empty
            // capability list, which yields a zero-length array.
            if ((result == null)) {
                return null;
            }
            else {
                // The result has exactly one entry per reported value, in the same order as the
                // WMI array.
                ComputerSystem.PowerManagementCapabilitiesValues[] arrEnumVals = new ComputerSystem.PowerManagementCapabilitiesValues[result.Length];
                for (int i = 0; (i < result.Length); i = (i + 1)) {
                    // Each element is converted through Convert.ToInt32 because the raw elements
                    // are boxed integers whose width is not fixed here; a direct unboxing cast
                    // would throw on a mismatched type. Values outside the enum are kept as
                    // undefined enum numbers, not rejected, so 9 becomes
                    // (PowerManagementCapabilitiesValues)9.
                    arrEnumVals[i] = ((ComputerSystem.PowerManagementCapabilitiesValues)(System.Convert.ToInt32(result.GetValue(i))));
                }
                return arrEnumVals;
            }
        }
    }
}
