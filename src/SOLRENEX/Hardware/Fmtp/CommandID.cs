namespace SOLRENEX.Hardware.Fmtp
{
    /// <summary>
    /// These are plain int constants, not an enum, and many values repeat across device groups. For
    /// example, 1020 is GetAxisAct, MeasureFt and GetState. A value alone cannot be mapped back to
    /// one name, and two equal constants cannot both be case labels in one switch.
    /// </summary>
    public class CommandID
    {
        /// <summary>
        /// Hex and decimal notation are mixed, so compare by value: GetDeviceName 0x0B is 11, next
        /// to GetDeviceId 8 and SetDeviceName 12.
        /// </summary>
        public const int GetDeviceName = 0x0B;
        public const int GetDeviceId = 8;
        public const int SetDeviceId = 9;
        public const int GetUptime = 14;
        public const int GetResetCnt = 15;
        public const int SetDeviceName = 12;



        /// <summary>
        /// This axis block overlaps other groups: 1050 and 1052 are also GetDetectorValue and
        /// SetOdLed.
        /// </summary>
        public const int GetAxisAct = 1020;
        public const int GetAxisTgt = 1022;
        public const int SetAxisTgt = 1023;
        public const int GetAxisMax = 1026;
        public const int GetAxisErrorDetail = 1050;
        public const int GetAxisStatus = 1052;




        /// <summary>
        /// 0x0D is 13, 0x18 is 24, 0x19 is 25, 0x1A is 26 and 0x1B is 27.
        /// </summary>
        public const int Who = 0x00;
        public const int GetConfigString = 0x0D;
        public const int GetCfilesSha = 0x19;
        public const int GetProgramSha = 0x18;
        public const int GetFwId = 0x1B;
        public const int GetCommitBit = 0x1A;
        /// <summary>
        /// Get HW configuration CRC
        /// </summary>
        public const int GetHwConfig = 0x1D;
        /// <summary>
        /// Return firmware build number
        /// </summary>
        public const int GetBuildNr = 0x1C;
        /// <summary>
        /// These are decimal inside a hex block: GetSerialNr is 0x11 and GetFwVersion is 0x04.
        /// </summary>
        public const int GetSerialNr = 17;
        public const int GetFwVersion = 4;

        public const int Ping = 0x01;
        /// <summary>
        /// Run application in bootloader
        /// </summary>
        public const int RunBootloader = 0x03;
        /// <summary>
        /// Reset device (NUll-terminated string)
        /// </summary>
        public const int ResetNow = 0x32;
        /// <summary>
        /// Get number of I2c interface resets
        /// </summary>
        public const int GetI2cResetCnt = 0x33;
        /// <summary>
        /// 0x13 is 19, one below SetSerialSpeed 0x14 (20).
        /// </summary>
        public const int MasterPing = 0x13;
        /// <summary>
        /// Load defaults from Flash
        /// </summary>
        public const int LoadDefaultCalibrations = 0x17;
        /// <summary>
        /// Save EEPROM
        /// </summary>
        public const int SaveEedata = 0x16;
        /// <summary>
        /// 0x3C is 60.
        /// </summary>
        public const int GetChipTemperature = 0x3C;
        /// <summary>
        /// Ok is 100. String 0x65 (101) and Bool 0x66 (102) follow further down.
        /// </summary>
        public const int Ok = 0x64;
        public const int String = 0x65;
        /// <summary>
        /// The value type tags run from Uint8 110 through Float 116, and Page32 is 0x78 (120). They
        /// are not the Param.ParamType ordinals 0–9.
        /// </summary>
        public const int Uint8 = 0x6E;
        public const int Uint16 = 0x6F;
        public const int Uint32 = 0x70;
        public const int Int8 = 0x71;
        public const int Int16 = 0x72;
        public const int Int32 = 0x73;
        public const int Float = 0x74;
        /// <summary>
        /// Busy 0x2710 is 10000 and Ready 0x2711 is 10001, so Busy is the lower value.
        /// </summary>
        public const int Ready = 0x2711;
        public const int Busy = 0x2710;
        /// <summary>
        /// Error is 130, LostResponse 140, NoSuchCommand 200 and MalformedStruct 201.
        /// </summary>
        public const int Error = 0x82;
        public const int LostResponse = 0x8C;
        public const int NoSuchCommand = 0xC8;
        public const int MalformedStruct = 0xC9;
        /// <summary>
        /// 0x190 is 400.
        /// </summary>
        public const int CalibrationResponse = 0x190;
        public const int Bool = 0x66;
        /// <summary>
        /// 0x14 is 20. Its failure code UnsupportedSerialSpeed 0x12D (301) sits in the 300 error
        /// block.
        /// </summary>
        public const int SetSerialSpeed = 0x14;
        /// <summary>
        /// Requested serial speed isn't supported
        /// </summary>
        public const int UnsupportedSerialSpeed = 0x12D;
        // main levels
        public const int GetMainValveInterval = 1070;
        /// <summary>
        /// A reply carries the request value plus 1000: GetMainValveInterval 1070 is answered by
        /// 2070. The setter here is get plus one.
        /// </summary>
        public const int MainValveInterval = 2070;
        public const int SetMainValveInterval = 1071;
        // flm olevel
        /// <summary>
        /// Get flashlight OD intensity
        /// </summary>
        public const int GetFlmSaturation = 1000;
        /// <summary>
        /// Reply to GetFlmSaturation 1000 (2000 = 1000 + 1000).
        /// </summary>
        public const int FlmSaturation = 2000;
        public const int SetFlmSaturation = 1001;
        public const int GetFlmMeasuring = 1010;
        public const int FlmMeasuring = 2010;
        public const int SetFlmMeasuring = 1011;
        // measuring parameters
        public const int MeasureFt = 1020;
        /// <summary>
        /// Reply to MeasureFt 1020. Qy 2030 answers MeasureQy 1030 the same way.
        /// </summary>
        public const int Ft = 2020;
        public const int MeasureQy = 1030;
        public const int Qy = 2030;
        /// <summary>
        /// I2C Err: NAK received during transmit sequence
        /// </summary>
        public const int I2cComunicationError = 500;
        /// <summary>
        /// Program memory read overflow
        /// </summary>
        public const int EepromError = 0x12C;
        /// <summary>
        /// No such component exist
        /// </summary>
        public const int NoSuchComponent = 0x12E;
        /// <summary>
        /// ADC Error: ADC_SOURCE_REFMV - ADC_REF_REF2_5V_VREFEN
        /// </summary>
        public const int Overflow = 0x12F;
        /// <summary>
        /// No sensor responds
        /// </summary>
        public const int NoSensor = 0x130;
        /// <summary>
        /// Sensor not calibrated
        /// </summary>
        public const int NotCalibrated = 0x131;
        /// <summary>
        /// Math calculation error
        /// </summary>
        public const int CalculationError = 0x132;
        /// <summary>
        /// Value out of range
        /// </summary>
        public const int OutOfRange = 0x133;
        /// <summary>
        /// Decimal inside a hex run: 0x12C–0x133 are 300–307, this is 308, and FramError 0x136 is
        /// 310. No constant here takes 309.
        /// </summary>
        public const int RegressionWarning = 308;
        /// <summary>
        /// packet FRAMING error on uart
        /// </summary>
        public const int FramError = 0x136;
        /// <summary>
        /// Erase program memory
        /// </summary>
        public const int EraseProgramMemory = 0x3E8;
        /// <summary>
        /// Erase data memory
        /// </summary>
        public const int EraseDataMemory = 0x3E9;
        /// <summary>
        /// 32bytes data page
        /// </summary>
        public const int Page32 = 0x78;
        /// <summary>
        /// page index, 256 bytes
        /// </summary>
        public const int WritePage = 0x3EA;
        /// <summary>
        /// False mean unsuccessful
        /// </summary>
        public const int ProgramCompleted = 0x3EB;
        /// <summary>
        /// Run loaded programm
        /// </summary>
        public const int RunUserland = 0x3EC;
        /// <summary>
        /// Programm not uploaded
        /// </summary>
        public const int ProgramNotLoaded = 0x259;
        /// <summary>
        /// 0x258 is 600 and ProgramNotLoaded 0x259 is 601. The bootloader commands
        /// EraseProgramMemory through RunUserland are 1000–1004, the same values used by light and
        /// pressure commands.
        /// </summary>
        public const int ProgramWriteError = 0x258;
        /// <summary>
        /// Set light dac percentage value
        /// </summary>
        public const int SetLightIntensityDacAbs = 0x3eb;
        // actinic
        /// <summary>
        /// Get system light settings
        /// </summary>
        public const int GetLightSettings = 0x3E9;
        /// <summary>
        /// 0x7D1 is 2001, the reply to GetLightSettings 0x3E9 (1001). The plus-1000 rule holds in
        /// hex as well.
        /// </summary>
        public const int LightSettings = 0x7D1;
        /// <summary>
        /// Set light intensity in percentage
        /// </summary>
        public const int SetLightIntensityUe = 0x3EA;
        /// <summary>
        /// Get current light calibration array
        /// </summary>
        public const int GetLightCalibration = 0x3ED;
        /// <summary>
        /// 0x7D5 is 2005, the reply to GetLightCalibration 0x3ED (1005).
        /// </summary>
        public const int LightCalibration = 0x7D5;
        /// <summary>
        /// Switch ON system light
        /// </summary>
        public const int SetLightState = 0x3EC;
        /// <summary>
        /// Set unit calibration array pos: ID data[3]
        /// </summary>
        public const int SetLightCalibration = 0x3ee;
        /// <summary>
        /// Read and clear pressure errors
        /// </summary>
        public const int GetErrorReg = 0x3F2;
        /// <summary>
        /// Value change event
        /// </summary>
        public const int TempChange = 0x2AF8;
        /// <summary>
        /// Events start at TempChange 0x2AF8 (11000). This one is 11001, ProtocolChange 11003,
        /// ErrorRegister 11004 and OdCalibrationChange 11006.
        /// </summary>
        public const int LightChange = 0x2AF9;
        public const int ProtocolChange = 0x2AFB;
        public const int ErrorRegister = 0x2AFC;
        public const int OdCalibrationChange = 0x2AFE;
        /// <summary>
        /// int32 target pressure
        /// </summary>
        public const int SetTargetPressure = 0x3E9;
        /// <summary>
        /// 0x3E8 is 1000 and SetTargetPressure 0x3E9 is 1001.
        /// </summary>
        public const int GetTargetPressure = 0x3E8;
        /// <summary>
        /// Get pressure control module state PressureCtrlState.IDLE
        /// </summary>
        public const int GetState = 1020;
        public const int SetState = 1021;
        /// <summary>
        /// 0x3F2 is 1010, the same value as GetErrorReg. SetWaitTime 0x3F3 is 1011.
        /// </summary>
        public const int GetWaitTime = 0x3F2;
        public const int SetWaitTime = 0x3F3;
        public const int GetPumpPwm = 1030;
        public const int SetPumpPwm = 1031;
        /// <summary>
        /// The pressure event sits in its own 11500 block.
        /// </summary>
        public const int PressError = 11500;
        /// <summary>
        /// Reply 2050 answers GetDetectorValue 1050. GetDetectorValueR 1051 has no reply constant
        /// here.
        /// </summary>
        public const int GetDetectorValue = 1050;
        public const int DetectorValue = 2050;
        public const int GetDetectorValueR = 1051;
        public const int SetOdLed = 1052;
        /// <summary>
        /// Measure requests pair with replies too: MeasureOd 1041 is answered by Od 2041.
        /// </summary>
        public const int MeasureOd = 1041;
        public const int Od = 2041;
        /// <summary>
        /// 1040 is also GetPressure and FluorPenCalibrateOd.
        /// </summary>
        public const int CalibrateOd = 1040;
        public const int GetOdCalConsts = 1042;
        public const int OdCalConsts = 2042;
        public const int SetOdCalConsts = 1043;
        public const int GetOptDetConsts = 1060;
        public const int OptDetConsts = 2060;
        public const int SetOptDetConsts = 1061;
        /// <summary>
        /// Get critical pressure from EEPROM
        /// </summary>
        public const int GetCritPressure = 1041;
        /// <summary>
        /// GetPressure 1040 is below GetCritPressure 1041, and SetCritPressure 1042 is below
        /// GetPressureOffset 1043.
        /// </summary>
        public const int GetPressure = 1040;
        /// <summary>
        /// Get pressure offsets values
        /// </summary>
        public const int GetPressureOffset = 1043;
        /// <summary>
        /// Set critical pressure in EEPROM
        /// </summary>
        public const int SetCritPressure = 1042;
        /// <summary>
        /// Set depression and pressure offsets and write them into EEPROM
        /// </summary>
        public const int SetPressureOffset = 1044;
        /// <summary>
        /// Get main pump state
        /// </summary>
        public const int GetMainPump = 0x442;
        /// <summary>
        /// Set main pump state
        /// </summary>
        public const int SetMainPump = 0x443;
        /// <summary>
        /// Get co2mediumValueId value
        /// </summary>

        public const int GetCo2Medium = 0x3FC;
        /// <summary>
        /// Get of the Co2 for air mode calibration
        /// </summary>
        public const int GetCo2Calibration = 0x3FD;
        /// <summary>
        /// Set of the Co2 for air mode calibration
        /// </summary>
        public const int SetCo2Calibration = 0x3FE;

        /// <summary>
        /// 1010–1013 repeat GetFlmMeasuring, SetFlmMeasuring, GetValveFlow and others.
        /// </summary>
        public const int GetCo2Air = 1010;
        public const int SendVaisalaDisp = 1011;
        public const int SetVaisalaCalTemp = 1012;
        public const int SetVaisalaCalPress = 1013;

        /// <summary>
        /// Get o2mediumValueId value
        /// </summary>
        public const int GetO2Medium = 0x406;
        /// <summary>
        /// Get spinex valve flow target setting
        /// </summary>

        public const int GetFlowTarget = 0x3E9;
        /// <summary>
        /// Get spinex valve flow
        /// </summary>
        public const int GetFlow = 0x3E8;
        /// <summary>
        /// get spinex O2 measured value
        /// </summary>
        public const int GetAirO2Value = 1170;
        /// <summary>
        /// Get spinex valve flow max setting
        /// </summary>
        public const int GetFlowMax = 0x3EB;
        /// <summary>
        /// Get Temperature of Breathing Air spinex
        /// </summary>
        public const int GetTempBrAirS = 1051;
        /// <summary>
        /// set spinex air O2 calibration entry
        /// </summary>
        public const int SetAirO2Calib = 1171;
        /// <summary>
        /// Set spinex valve flow target setting
        /// </summary>
        public const int SetFlowTarget = 0x3EA;
        /// <summary>
        /// Get Temperature of Breathing Air
        /// </summary>
        public const int GetTempBrAir = 1050;
        /// <summary>
        /// erase all Air O2 calibration table entries
        /// </summary>
        public const int EraseAirO2Caltab = 1172;
        /// <summary>
        /// Get Temperature of Chamber spinex
        /// </summary>
        public const int GetTempChamberS = 1053;
        /// <summary>
        /// Get Temperature of Chamber
        /// </summary>
        public const int GetTempChamber = 1052;
        /// <summary>
        /// Set spinex chamber target temperature setting
        /// </summary>
        public const int SetChamberTarget = 1055;
        /// <summary>
        /// Get spinex chamber target temperature setting
        /// </summary>
        public const int GetChamberTarget = 1054;
        /// <summary>
        /// Get spinex AirO2CaltabCnt
        /// </summary>
        public const int GetAirO2CaltabCnt = 1173;
        /// <summary>
        /// Get table AirO2caltab item at position
        /// </summary>
        public const int GetAirO2CaltabItem = 1174;
        /// <summary>
        /// Set table item at position
        /// </summary>
        public const int SetAirO2CaltabItem = 1175;
        /// <summary>
        /// Get Cuvette Temerature Heater PWM in Percentage value
        /// </summary>
        public const int GetTempPwm = 0x456;
        /// <summary>
        /// Get Flask Pressure
        /// </summary>
        public const int GetPrecPressure = 1045;
        /// <summary>
        /// Get Vaisala Pump maximum power value in Percentage
        /// </summary>
        public const int GetVaisalaPump = 1130;
        /// <summary>
        /// Send stirrer in medium start command. Has to follow drain or drain & fill procedure
        /// </summary>
        public const int StartZ = 1070;
        /// <summary>
        /// Set Vaisala Pump maximum power value in Percentage
        /// </summary>
        public const int SetVaisalaPump = 1131;
        /// <summary>
        /// Send stirrer in medium stop command. Stop override mode
        /// </summary>
        public const int StopZ = 1071;
        /// <summary>
        /// Get Outlet temperature value
        /// </summary>
        public const int GetTempMedium = 1056;
        /// <summary>
        /// Get stirrer in medium power value
        /// </summary>
        public const int GetZStirrer = 1120;
        /// <summary>
        /// Get Co2 Medium mode
        /// </summary>
        public const int GetMode = 1060;
        /// <summary>
        /// Set stirrer in medium power value
        /// </summary>
        public const int SetZStirrer = 1121;
        /// <summary>
        /// Set CO2 compresure stateValueId value
        /// </summary>
        public const int SetCo2CompState = 1151;

        /// <summary>
        /// Get CO2 compresure stateValueId value
        /// </summary>
        public const int GetCo2CompState = 1150;
        /// <summary>
        /// Set is get plus one (1080/1081). StartDrain 1072 and StopDrain 1073 are a start/stop
        /// pair.
        /// </summary>
        public const int SetSmallValves = 1081;
        public const int GetSmallValves = 1080;
        public const int SetIntakePwm = 1141;
        public const int StopDrain = 1073;
        public const int GetIntakePwm = 1140;
        public const int StartDrain = 1072;
        /// <summary>
        /// stop bubbles event
        /// </summary>
        public const int StopBubbles = 1180;
        /// <summary>
        /// resume bubbles event
        /// </summary>
        public const int ResumeBubbles = 1181;
        /// <summary>
        /// Get BubblesBroken state
        /// </summary>
        public const int GetBubblesState = 1182;
        /// <summary>
        /// Pressure event in the 11300 block.
        /// </summary>
        public const int CriticalPressureEvent = 11300;
        /// <summary>
        /// Profuk state (Obsolete)
        /// </summary>
        public const int Profuk = 1160;
        /// <summary>
        /// 0x3E9 is 1001. GetValveInfo 0x3FC is 1020, answered by ValveInfo 2020, and it equals
        /// GetCo2Medium.
        /// </summary>
        public const int SetMode = 0x3E9;
        public const int GetValveInfo = 0x3FC;
        public const int ValveInfo = 2020;
        /// <summary>
        /// ADC Gas type value change. Read only before 240917, never Implement this command
        /// </summary>
        public const int SetValveGasType = 0x3FD;
        /// <summary>
        /// Reply ValveFlows 2010 answers GetValveFlow 1010.
        /// </summary>
        public const int GetValveFlow = 1010;
        public const int ValveFlows = 2010;
        public const int GetValveFlowPrc = 1011;
        public const int GetValveFlowS = 1012;
        public const int SetValveFlow = 1013;
        /// <summary>
        /// Here the getter 1031 is above the setter 1030, so a set value cannot be derived by
        /// adding one.
        /// </summary>
        public const int GetValveInit = 1031;
        public const int SetValveInit = 1030;
        public const int GetFlowWarn = 1050;
        public const int SetFlowWarn = 1051;
        /// <summary>
        /// Reply TotalFlow 2040 answers GetTotalFlow 1040, with SetTotalFlow 1041.
        /// </summary>
        public const int GetTotalFlow = 1040;
        public const int TotalFlow = 2040;
        public const int SetTotalFlow = 1041;
        public const int GetCo2InAirMode = 1070;
        public const int SetCo2InAirMode = 1071;
        public const int GetCo2InAirPpm = 1072;
        public const int SetCo2InAirPpm = 1073;
        /// <summary>
        /// Flow reading differs from the target more than the failure limit
        /// </summary>
        public const int OkWarning = 0x2BC;
        /// <summary>
        /// Gas absolute mode selected
        /// </summary>
        public const int AbsModeSelected = 0x2BD;
        /// <summary>
        /// Gas Mode was modified
        /// </summary>
        public const int ModeChange = 11403;
        /// <summary>
        /// Value change trigger on Unit side
        /// </summary>
        public const int GasTypeChange = 11402;
        /// <summary>
        /// Value change trigger on Unit side
        /// </summary>
        public const int ValveInitChange = 11401;
        /// <summary>
        /// Value change trigger on Unit side
        /// </summary>
        public const int FlowChange = 11400;
        /// <summary>
        /// Get GetPressureCtrl State PressureCtrlState.IDLE
        /// </summary>
        public const int GetPressureCtrl = 1062;
        /// <summary>
        /// Get Pressure Control error and warning register
        /// </summary>
        public const int GetPressureErr = 1063;
        /// <summary>
        /// Start Pressure Control
        /// </summary>
        public const int StartPressureCtrl = 1060;
        /// <summary>
        /// Stop Pressure Control
        /// </summary>
        public const int StopPressureCtrl = 1061;
        /// <summary>
        /// get calibration constants
        /// </summary>
        public const int GetCalibConst = 1070;
        /// <summary>
        /// calibration constants
        /// </summary>
        public const int CalibConst = 2070;
        /// <summary>
        /// set calibration constants
        /// </summary>
        public const int SetCalibConst = 1071;
        /// <summary>
        /// OD intensity
        /// </summary>
        public const int GetIntensity = 1080;
        /// <summary>
        /// Reply to GetIntensity 1080.
        /// </summary>
        public const int Intensity = 2080;
        /// <summary>
        /// get waterlevel in flask
        /// </summary>
        public const int GetWaterLevel = 0x456;
        /// <summary>
        /// get airpump state
        /// </summary>
        public const int GetAirpumpState = 0x460;
        /// <summary>
        /// set airpump motor state and direction
        /// </summary>
        public const int SetAirpumpState = 0x461;
        /// <summary>
        /// set RTC time
        /// </summary>
        public const int SetTime = 1081;
        /// <summary>
        /// get RTC time
        /// </summary>
        public const int GetTime = 1080;
        /// <summary>
        /// get co2 equlibrator temperature offset
        /// </summary>
        public const int GetTempOffset = 1100;
        /// <summary>
        /// set co2 equlibrator temperature offset
        /// </summary>
        public const int SetTempOffset = 1101;
        /// <summary>
        /// The getter/setter order is reversed here: SetTrState 0x3e9 (1001) is above GetTrSettings
        /// 0x3e8 (1000), and GetTrTemp 0x3eb (1003) is above SetTrTemp 0x3ea (1002). TrSettings
        /// 2000 answers GetTrSettings.
        /// </summary>
        public const int SetTrState = 0x3e9;
        public const int GetTrSettings = 0x3e8;
        public const int TrSettings = 2000;
        public const int GetTrTemp = 0x3eb;
        public const int SetTrTemp = 0x3ea;
        /// <summary>
        /// get execution time
        /// </summary>
        public const int GetProtocolStart = 1065;
        /// <summary>
        /// set execution time
        /// </summary>
        public const int SetProtocolStart = 1066;
        /// <summary>
        /// get values of OD, FT, QY
        /// </summary>
        public const int GetProtocolState = 1067;
        /// <summary>
        /// values of OD, FT, QY
        /// </summary>
        public const int ProtocolState = 2067;
        /// <summary>
        /// set values of OD, FT, QY
        /// </summary>
        public const int SetProtocolState = 1060;
        /// <summary>
        /// get ftm, qym, odm, odw, ledm, state(run,stop,pause)
        /// </summary>
        public const int GetProtocolTiming = 1063;
        /// <summary>
        /// ftm, qym, odm, odw, ledm, state(run,stop,pause)
        /// </summary>
        public const int ProtocolTiming = 2063;
        /// <summary>
        /// set ftm, qym, odm, odw, ledm, state(run,stop,pause)
        /// </summary>
        public const int SetProtocolTiming = 1064;
        /// <summary>
        /// get period, pauseOD, ftdur, qydur, odled, tempcntr, label
        /// </summary>
        public const int GetProtocolFunction = 1061;
        /// <summary>
        /// period, pauseOD, ftdur, qydur, odled, tempcntr, label
        /// </summary>
        public const int ProtocolFunction = 2061;
        /// <summary>
        /// set period, pauseOD, ftdur, qydur, odled, tempcntr, label
        /// </summary>
        public const int SetProtocolFunction = 1062;
        /// <summary>
        /// get mode od1660(OD5.45), function (Temp, Qy, FT), light
        /// </summary>
        public const int GetFunctionConfig = 1068;
        /// <summary>
        /// 311 follows FramError 310 in the 300 status block.
        /// </summary>
        public const int ProtocolRunning = 311;
        /// <summary>
        /// ActinicLight max calibration value
        /// </summary>
        public const int SetLightCalibrationMax = 1033;
        /// <summary>
        /// Light setters run 1023–1025, and 1023 equals SetAxisTgt.
        /// </summary>
        public const int SetLightPercentage = 1023;
        public const int SetLightIntensity = 1024;
        public const int SetLightDac = 1025;
        /// <summary>
        /// MeasureOdAll 1094 and ObtainOd 1095 have no reply constant here.
        /// </summary>
        public const int MeasureOdAll = 1094;
        /// <summary>
        /// get OD in all wavelength
        /// </summary>
        public const int ObtainOd = 1095;
        /// <summary>
        /// 1090 is also GetMainPump 0x442. GetFramPtr 1091 is also GetDetectorTemperature.
        /// </summary>
        public const int GetFramData = 1090;
        public const int GetFramPtr = 1091;
        /// <summary>
        /// 0x3E8 is 1000, answered by PumpInfo 0x7D0 (2000). The setters that follow are 1001–1004.
        /// </summary>
        public const int GetInfo = 0x3E8;
        /// <summary>
        /// SerialNumber, date of production, id_number, relay count, Sarray(Name:Descr), array(System:Slot), State:Info[]
        /// </summary>
        public const int PumpInfo = 0x7D0;
        public const int SetFlow = 0x3E9;
        public const int SetSpeed = 0x3EA;
        public const int SetMaxFlow = 0x3EB;
        public const int SetDirection = 0x3EC;
        /// <summary>
        /// 0x50A is 1290, answered by FluidPressure 2290. The offset commands follow at 1291–1293.
        /// </summary>
        public const int GetFluidPressure = 0x50A;
        public const int FluidPressure = 2290;
        /// <summary>
        /// GetParS 1200 is answered by Par 2200. The calibration getter is 1201 and the setter
        /// 1202.
        /// </summary>
        public const int SetParCalibration = 1202;
        public const int GetParS = 1200;
        public const int Par = 2200;
        public const int GetParCalibration = 1201;
        public const int GetFpOffsets = 1292;
        public const int SetFpOffsets = 1293;
        public const int CalibrateFpOffsets = 1291;
        public const int GetAdcReinitCnt = 1310;
        /// <summary>
        /// 0x4E2 is 1250 and GetCo2Temp 0x4E5 is 1253.
        /// </summary>
        public const int GetCo2 = 0x4E2;
        public const int GetCo2Temp = 0x4E5;
        /// <summary>
        /// Reply OdLedTypes 2128 answers 1128.
        /// </summary>
        public const int GetOdLedTypes = 1128;
        /// <summary>
        /// OD led types
        /// </summary>
        public const int OdLedTypes = 2128;
        public const int GetOdCalibration = 1122;
        public const int GetOdTempCalConsts = 1126;
        public const int SetOdTempCalConsts = 1127;
        public const int MeasureWithLed = 1303;
        public const int GetDetectorTemperature = 1091;
        /// <summary>
        /// Reply OptDetValue 2300 answers 1300.
        /// </summary>
        public const int GetOptDetValue = 1300;
        public const int OptDetValue = 2300;
        public const int GetOptDetValueRm = 1304;
        public const int ReadDetCalCorrByte = 1287;
        public const int WriteDetCalCorrByte = 1288;
        public const int GetOptDetOffsets = 1282;
        public const int SetOptDetOffsets = 1283;
        public const int GetOptDetNoise = 1284;
        public const int SetOptDetNoise = 1285;
        /// <summary>
        /// 1150 is also GetCo2CompState.
        /// </summary>
        public const int GetPh = 1150;
        /// <summary>
        /// get ph value
        /// </summary>
        public const int GetPhRaw = 1151;
        public const int SetPhCalibration = 1153;
        public const int GetPhCalibration = 1152;
        public const int SetPhAdcCalibration = 1155;
        public const int GetPhAdcCalibration = 1154;
        public const int GetO2h2Mode = 1050;
        public const int SetO2H2Mode = 1051;
        /// <summary>
        /// GetO2h2Calibration 1143 is answered by O2h2Calibration 2143.
        /// </summary>
        public const int GetO2h2 = 1140;
        public const int GetO2h2Calibration = 1143;
        public const int O2h2Calibration = 2143;
        public const int SetO2h2Calibration = 1144;
        public const int GetO2h2TempCalibration = 1141;
        public const int SetO2h2TempCalibration = 1142;
        /// <summary>
        /// 0x2bc1 is 11201. The 11200 event block also holds I2cError 11200, ExtLightChange 11202,
        /// ActinicPulseStateChange 11203, FlmSaturationChange 11204, FlmMeasuringChange 11205 and
        /// PwmChange 11206.
        /// </summary>
        public const int H202PolarityChange = 0x2bc1;
        public const int SetFlmSaturationPrc = 1022;
        public const int FlmSaturationChange = 0x2BC4;
        /// <summary>
        /// Value change trigger on Unit side
        /// </summary>
        public const int FlmMeasuringChange = 0x2BC5;
        public const int MeasureQyS = 1131;
        /// <summary>
        /// Reply PwmSettings 2060 answers 1060.
        /// </summary>
        public const int GetPwmSettings = 1060;
        public const int PwmSettings = 2060;
        public const int SetPwm = 1061;
        /// <summary>
        /// Leading zeros do not change the value, which is 0x2bc6 = 11206.
        /// </summary>
        public const int PwmChange = 0x00002bc6;
        public const int SetTrEnableBoot = 1230;
        /// <summary>
        /// Replies follow the plus-1000 rule: TrRegInfo 2194 and TrOutput 2196.
        /// </summary>
        public const int TrGetRegInfo = 1194;
        /// <summary>
        /// Expansion redgister information
        /// </summary>
        public const int TrRegInfo = 2194;
        public const int TrSetRegInfo = 1195;
        public const int TrGetOutput = 1196;
        /// <summary>
        /// Expansion output
        /// </summary>
        public const int TrOutput = 2196;
        public const int TrSetOutput = 1197;
        public const int TrGetHwid = 1198;
        /// <summary>
        /// 1261 is one above GetPeripheryState 1260.
        /// </summary>
        public const int DetectI2cDevice = 1261;
        public const int GetPeripheryState = 1260;
        public const int I2cError = 11200;
        /// <summary>
        /// These repeat the light values: 0x3e9 is 1001, answered by 0x7d1 (2001). The pairs are
        /// not uniform: SetActinicLightDacPerc 1004 is below its getter 1005, while
        /// SetActinicLightCalibration 1007 is above its getter 1006.
        /// </summary>
        public const int GetActinicLightSettings = 0x00003e9;
        public const int ActinicLightSettings = 0x000007d1;
        public const int SetActinicLightState = 0x00003eb;
        public const int SetActinicLightIntensity = 0x00003ea;
        public const int GetActinicLightDacPerc = 0x00003ed;
        public const int SetActinicLightDacPerc = 0x00003ec;
        public const int SetActinicLightCalibration = 0x00003ef;
        public const int GetActinicLightCalibration = 0x00003ee;
        public const int GetActinicPulseSettings = 0x00003f2;
        /// <summary>
        /// Decimal reply to GetActinicPulseSettings 0x3f2 (1010).
        /// </summary>
        public const int ActinicPulseSettings = 2010;
        public const int SetActinicPulseSettings = 0x00003f3;
        public const int GetActinicPulseState = 0x00003f4;
        public const int SetActinicPulseState = 0x00003f5;
        public const int ActinicPulseStateChange = 11203;
        /// <summary>
        /// 1033 equals SetLightCalibrationMax. GetExtLightSettings 1038 is answered by 2038.
        /// </summary>
        public const int GetExtLightCalibration = 1033;
        public const int SetExtLightCalibration = 1034;
        public const int SetExtLightDacPerc = 1035;
        public const int SetExtLightIntensity = 1036;
        public const int SetExtLightState = 1037;
        public const int GetExtLightSettings = 1038;
        public const int ExtLightSettings = 2038;
        public const int SetExtLightName = 1039;
        public const int ExtLightChange = 11202;
        /// <summary>
        /// Not the get-plus-one pattern: GetSwitches 1070, GetSwitch 1071, SetSwitches 1072,
        /// SetSwitch 1073.
        /// </summary>
        public const int GetSwitches = 1070;
        public const int SetSwitches = 1072;
        public const int GetSwitch = 1071;
        public const int SetSwitch = 1073;
        public const int GetCalInfo = 1271;
        /// <summary>
        /// Pump commands occupy 1220–1227. The getter and setter ordering varies: SetPumpValve 1225
        /// is above GetPumpValve 1224.
        /// </summary>
        public const int GetPumpInfo = 1221;
        public const int GetPumps = 1220;
        public const int SetPumpState = 1223;
        public const int SetPumpParams = 1222;
        public const int SetPumpValve = 1225;
        /// <summary>
        /// Get pump valve
        /// </summary>
        public const int GetPumpValve = 1224;
        public const int SetPumpMaxFlow = 1227;
        public const int StartPumpCalibration = 1226;
        /// <summary>
        /// Tr commands mostly occupy 1180–1198. TrGetFwInfo 1193 is answered by TrFwInfo 2193.
        /// </summary>
        public const int TrGetFwVersion = 1080;
        public const int TrWho = 1180;
        public const int TrGetTcal = 1191;
        public const int TrSetTcal = 1192;
        public const int TrGetFwInfo = 1193;
        /// <summary>
        /// Firmware information UID
        /// </summary>
        public const int TrFwInfo = 2193;
        public const int TrSendBuffer = 1188;
        public const int TrFillPage = 1187;
        public const int TrProgramErase = 1185;
        public const int TrRunUserland = 1184;
        public const int TrProgrammingCompleted = 1181;
        public const int TrProgrammingState = 1182;
        public const int TrRunBootloader = 1183;
        public const int GetLevelRegister = 1210;
        public const int GetLevelSensor = 1211;
        public const int TrGetErrStatus = 1084;
        public const int TrResend = 1190;
        public const int TrResendP = 1189;
        /// <summary>
        /// GetO2 1000 repeats GetFlmSaturation and GetInfo.
        /// </summary>
        public const int GetO2 = 1000;
        public const int GetTemp = 1003;
        public const int GetO2Ow = 1004;
        public const int SetValveMask = 1011;
        public const int GetValveMask = 1010;
        /// <summary>
        /// 0x3e8 is 1000.
        /// </summary>
        public const int GasMixerGetMode = 0x00003e8;
        /// <summary>
        /// These equal CalibrateOd 1040, MeasureOd 1041 and Od 2041. MultiCultivatorODMeasureOd
        /// 1092 is answered by MultiCultivatorOd 2092.
        /// </summary>
        public const int FluorPenCalibrateOd = 1040;
        public const int MultiCultivatorODCalibrateOd = 1093;
        public const int PeristalticPumpSetState = 1005;
        public const int MultiCultivatorODMeasureOd = 1092;
        public const int MultiCultivatorOd = 2092;
        public const int FluorPenMeasureOd = 1041;
        public const int FluorPenOd = 2041;
    }
}
