using System;

namespace torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper
{
    /// <summary>
    /// The platforms of the MATLAB installations to list. The shims pass the value boxed through
    /// MethodInfo.Invoke into the MATLAB install-service assembly, whose methods take it as its
    /// number (an enum type of that assembly would refuse this one under Mono).
    /// </summary>
    [Flags]
    public enum MatlabPlatformFilter
    {
        /// <summary>
        /// 32-bit MATLAB installations.
        /// </summary>
        MatlabX86 = 1,

        /// <summary>
        /// 64-bit MATLAB installations.
        /// </summary>
        MatlabX64 = 2
    }
}
