using System.ComponentModel;

namespace MagComm
{
    /// <summary>
    /// The possible control/User issued commands supported by the MagComm class
    /// </summary>
    public enum Command : byte
    {
        /// <summary>
        /// These values run 7..23 after PrivateCommands' 0..6, so both share one byte space without
        /// overlap; IssueCommandAsync depends on RFLockOn and LaserOn being the lowest and highest.
        /// </summary>
        AutoStart = 15,
        CellHeaterOff = 20,				//Firmware command to turn the internal cell heater off
        CellHeaterOn = 21,				//Firmware command to turn the internal cell heater on
        ISROff = 12,
        ISROn = 11,
        Laser1LockOff = 16,
        Laser1LockOn = 17,
        Laser2LockOff = 18,
        Laser2LockOn = 19,				//Lock the magnetometer's second laser
        LaserOff = 22,
        LaserOn = 23,
        LineFilterOff = 10,
        LineFilterOn = 9,
        ResetMag = 14,
        RFLockOff = 8,
        RFLockOn = 7,
        /// <summary>
        /// Reset the firmware's internal cycle counter for measuring the rate of data generation
        /// </summary>
        ZeroCycleCounter = 13,
    }

    internal enum PrivateCommands : byte
    {
        GetState = 0,
        GetDataRate = 1,
        GetSerialNumber = 2,
        GetFirmware = 3,
        CycleDecimationTime = 4,
        GetLineFilterStatus = 5,
        GetRFLockStatus = 6,
        /// <summary>
        /// The first unused value, which Command starts from at 7.
        /// </summary>
        NextAvailable = 7,
    }

    /// <summary>
    /// Enumerated type to represent the autoscaling modes
    /// </summary>
    public enum ScaleMode
    {
        /// <summary>
        /// Autoscaling is off
        /// </summary>
        Off = 0,

        /// <summary>
        /// Autoscaling is in grow only mode, the scale will only be readjusted if data outside the current
        /// scale is encountered
        /// </summary>
        [Description("Grow Only")]
        GrowOnly = 1,

        /// <summary>
        /// Autoscaling is fully ensabled, meaning that the scale will be dynamically
        /// resized at all times to match the most appropraite scale for the data
        /// </summary>
        On = 2,
    }

    /// <summary>
    /// Flag bits combine, and LaserOff, being zero, means no bit is set.
    /// </summary>
    [System.Flags]
    public enum State : byte
    {
        LaserOff = 0,
        LaserOn = 1,
        LaserLocked = 2,
        RFLocked = 4,
        CellLocked = 8
    }
}
