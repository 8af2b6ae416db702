namespace SOLRENEX.Fmtp
{
    // FMTP command ids by command set, the values of SOLRENEX.Hardware.Fmtp.CommandID
    // (ids repeat between device families, so each set is its own enum)

    public enum CoreCommandSet
    {
        GET_DEVICENAME = 0,     // Who
        PING = 1,               // Ping
        GET_NETWORKID = 8,      // GetDeviceId
        STORE_NETWORKID = 9,    // SetDeviceId
        STORE_DEVICENAME = 10,
        GET_DEVICEDESC = 11,    // GetDeviceName
        STORE_DEVICEDESC = 12,  // SetDeviceName
        /// <summary>
        /// RET_OK is 100 in every set that has it. Reply ids here follow the value type in the
        /// comments: 101 string, 102 bool, 110 Uint8, 111 Uint16, 112 Uint32, 116 Float.
        /// </summary>
        RET_OK = 100,
        RET_DEVICENAME = 101,   // String
        /// <summary>
        /// Same value as RET_DEVICENAME, so ToString on 101 may give either name, and a switch
        /// cannot list both as case labels.
        /// </summary>
        RET_DEVICEDESC = 101,   // String
        RET_NETWORKID = 112     // Uint32
    }

    public enum CommonCommandSet
    {
        GET_VERSION = 4,            // GetFwVersion
        GET_SERIAL = 17,            // GetSerialNr
        SET_BAUD = 20,              // SetSerialSpeed
        GET_PROGRAMSHA = 24,
        GET_CFILESSHA = 25,
        GET_CHECKSUM = 26,          // GetCommitBit
        GET_FIRMWAREVERSIONID = 27, // GetFwId
        GET_BUILD_NUMBER = 28,      // GetBuildNr
        GET_HARDWARE = 29,          // GetHwConfig
        RET_OK = 100,
        RET_STRING = 101,
        RET_BOOL = 102,
        RET_UINT16 = 111,
        RET_SERIAL = 112,           // Uint32
        RET_EBAUD = 301             // UnsupportedSerialSpeed
    }

    public enum UserlandCoreCommandSet
    {
        DOUPDATE = 3,           // RunBootloader
        GET_CONFIG = 13,        // GetConfigString
        GET_UPTIME = 14,
        GET_RESETCOUNT = 15,
        GET_MASTERPING = 19,    // MasterPing
        DOSWRESET = 50,         // ResetNow
        GET_I2CRESETCOUNT = 51,
        DOWDRESET = 52,
        DOI2CRESET = 53,
        RET_OK = 100,
        RET_CONFIGSTRING = 101, // String
        RET_ISMASTERPINGED = 102, // Bool
        RET_I2CRESETCOUNT = 111, // Uint16
        RET_UPTIME = 112,       // Uint32
        /// <summary>
        /// Shares 112 with RET_UPTIME; the reply id alone does not tell the two apart.
        /// </summary>
        RET_RESETCOUNT = 112    // Uint32
    }

    public enum ChipTemperatureCommandSet
    {
        GET_CHIP_TEMPERATURE = 60,
        RPL_CHIP_TEMPERATURE = 116  // Float
    }

    public enum PPumpCommandSet
    {
        GET_ALL = 1000,         // GetInfo
        SET_FLOW = 1001,
        SET_SPEED = 1002,
        SET_MAXFLOW = 1003,
        SET_DIRECTION = 1004,
        SET_STATE = 1005,       // PeristalticPumpSetState
        REP_ALL = 2000,         // PumpInfo
        RET_OK = 100,
        ERR_BAD_PARAM = 307     // OutOfRange
    }

    public enum TurbidoStatCommandSet
    {
        GET_VALVE_MASK = 1010,
        SET_VALVE_MASK = 1011,
        RET_VALVE_MASK = 110    // Uint8
    }

    public enum MCCommandSet
    {
        GET_THERMOSTATSTATE = 1000, // GetTrSettings
        SET_THERMOSTATSTATE = 1001, // SetTrState
        SET_THERMOSTATPHASE = 1002, // SetTrTemp
        GET_TEMPERATURE = 1003,     // GetTrTemp
        SET_MRALNT = 1037,          // SetExtLightState
        GET_MRALNT = 1038,          // GetExtLightSettings
        GET_SECONDFROM2012 = 1080,  // GetTime
        SET_SECONDFROM2012 = 1081,  // SetTime
        GET_SIMOD = 1092,           // MultiCultivatorODMeasureOd
        SET_ODMAXREPEAT = 1093,     // MultiCultivatorODCalibrateOd
        SET_ODMEASURE = 1094,       // MeasureOdAll
        GET_ODM = 1095,             // ObtainOd
        GET_TROFFSET = 1100,        // GetTempOffset
        SET_TROFFSET = 1101,        // SetTempOffset
        GET_WATERLEVEL = 1110,
        GET_AIRPUMPSTATE = 1120,
        SET_AIRPUMPSTATE = 1121,
        RET_OK = 100,
        PC_AIRPUMPSTATE = 110,      // Uint8
        /// <summary>
        /// Shares 110 with PC_AIRPUMPSTATE, just as PC_TROFFSET and PC_TEMPERATURE share 116.
        /// </summary>
        PC_WATERLEVEL = 110,        // Uint8
        PC_SECONDFROM2012 = 112,    // Uint32
        PC_TROFFSET = 116,          // Float
        PC_TEMPERATURE = 116,       // Float
        /// <summary>
        /// In these sets a structured reply is the request id plus 1000: 1000 -&gt; 2000, 1038
        /// -&gt; 2038, 1092 -&gt; 2092.
        /// </summary>
        PC_THERMOSTATSTATE = 2000,  // TrSettings
        PC_ALNT = 2038,             // ExtLightSettings
        PC_ODM = 2092               // MultiCultivatorOd
    }
}
