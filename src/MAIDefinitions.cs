namespace MAIv2MAL
{
    /// <summary>MasterSlaveMode values; 0 is standalone.</summary>
    public enum MAIMasterSlaveModeDefinitions
    {
        mamsModeMaster = 1,
        mamsModeSlave = 2
    }

    /// <summary>RealtimeFN values of an AD channel.</summary>
    public enum MAIAnalogInRealTimeFunctions
    {
        /// <summary>The PID controller: the same number as RtFunction.FFTRt.</summary>
        mairtfnControllerPhaseCorrectedPhaseAngleOut = 2
    }

    /// <summary>Digital I/O device commands.</summary>
    public enum MAIDIConfiguration : uint
    {
        diconfDINGetDIOChannelModulesDirections = 0x20
    }
}

namespace SmartMAI
{
    public static class MeasurementDevice
    {
        public enum Command : uint
        {
            CmdIEPECurrent = 0x21
        }

        public enum DataSize : ushort
        {
            SizeIEPECurrent = 4
        }

        /// <summary>RealtimeFN values; 0 is no function and 3 the trigger function.</summary>
        public enum RtFunction
        {
            FilterRt = 1,
            FFTRt = 2
        }
    }
}
