using System.Linq;
namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	///  Represents RalvaTo values.
	/// </summary>
	public enum ValueState
	{
		/// <summary>
		/// Value is unknown e.g. without request the value was not read back
		/// </summary>
		Unknown,
		/// <summary>
		/// Asynchronously the value is fetched from drive
		/// </summary>
		Fetching,
		/// <summary>
		/// Value is fetched previically
		/// </summary>
		Sync,
		/// <summary>
		/// Value is changed e.g. updated but not sent the drive
		/// </summary>
		Modified,

		// Other names the gateways' data links (008) use for the same states
		Updating = Fetching,
		Pending = Fetching,
		Cached = Sync,
		Loaded = Sync,
		OK = Sync,
		Valid = Sync,
		Invalid = Unknown,
		Error = Unknown,

		/// <summary>
		/// The application assigned the value itself (the DX5 extension reads its PSU address over CoE), so
		/// the parameter is not hidden as unknown; this build's own value
		/// </summary>
		VS_APP_ASSIGNED = 4,
	}

	/// <summary>
	/// Priority of the RalvaTo object poller.
	/// </summary>
	public enum RalvaToObjectPollerPriority
	{
		/// <summary>
		/// Lower numbers mean higher priority, so High is 0 and Low is 2; keep that order if values
		/// are added or compared numerically.
		/// </summary>
		High = 0,
		/// <summary>
		/// Normal sits between High and Low; code that compares priorities by their integer value
		/// relies on this ordering.
		/// </summary>
		Normal = 1,
		/// <summary>
		/// Low is the largest value; adding a lower priority would need a number above 2.
		/// </summary>
		Low = 2,
		/// <summary>
		/// The scope's state poll (RalvaToComponent_Scope); this build's own value (polls like Low)
		/// </summary>
		Application = 3,
		/// <summary>
		/// A drive function's state poll in the background (the auto-tuning state); this build's own value
		/// </summary>
		Background = 4,
		/// <summary>
		/// The poll a function creates for itself (the load-inertia state); this build's own value
		/// </summary>
		SpeciallyCreatedFunction = 5,
	}

	/// <summary>
	/// Represents RalvaTo Driver Information values.
	/// </summary>
	public enum RalvaToInfoConstants : uint
	{
		/// <summary>
		/// ["F0.0","Drive Series Number"], */
		/// </summary>
		DRIVE_SERIES = 1,
		/// <summary>
		/// ["F1.0","Drive Sub-Series Number"], */
		/// </summary>
		DRIVE_sub_SERIES = 2,
		/// <summary>
		/// ["F2.0","Control Table Version of Drive"], */
		/// </summary>
		TABLE_VERSION = 3,

		/// <summary>
		/// ["F3.0","Software Version"], */
		/// </summary>
		DSP_VER = 4,
		/// <summary>
		/// ["F3.1","Hardware Version"], */
		/// </summary>
		CPLD_VER = 5,
		/// <summary>
		/// ["F4.0, F4.1, F4.2, F4.3, F4.4, F4.5, F4.6, F4.7, F4.8, F4.9","Drive Model"],  
		/// </summary>
		DRIVE_MODEL_FIRST_CHAR = 6,
		/// <summary>
		/// ["F4.0, F4.1, F4.2, F4.3, F4.4, F4.5, F4.6, F4.7, F4.8, F4.9","Drive Model"],  
		/// </summary>
		DRIVE_MODEL_LAST_CHAR = 15,

		/// <summary>
		/// ["F5.0, F5.1, F5.2, F5.3, F5.4, F5.5, F5.6, F5.7, F5.8, F5.9","Motor Model"], */
		/// </summary>
		MOTOR_MODEL_FIRST_CHAR = 16,
		/// <summary>
		/// ["F5.0, F5.1, F5.2, F5.3, F5.4, F5.5, F5.6, F5.7, F5.8, F5.9","Motor Model"], */
		/// </summary>
		MOTOR_MODEL_LAST_CHAR = 25,
		/// <summary>
		/// ["F6.0","Boot Version"], 
		/// </summary>
		BOOT_FW_VER = 26,
		/// <summary>
		/// ["F7.0","Inertia Ratio Register Address"],  
		/// </summary>
		INERTIA_VAL_REG_ADDR = 27,
		/// <summary>
		/// ["F7.1","Inertia Ratio State Register Address"], */
		/// </summary>
		INERTIA_STATE_REG_ADDR = 28,
		/// <summary>
		/// ["F8.0","Encoder Type"], */
		/// </summary>
		ENCODER_TYPE = 29,

		/// <summary>
		/// ["F8.1","Single-Turn Linearity Resolution"], */
		/// </summary>
		ENCODER_SINGLE_LOOP_RESOLUTION = 30,

		/// <summary>
		/// ["F8.2","The Multi-Turn Linearity Resolution"], */
		/// </summary>
		ENCODER_MULTI_LOOP_ROSOLUTION = 31, 
		/// <summary>
		/// ["F9.0","Autotune State Addr"],  0x708 read only */
		/// </summary>
		TUNE_AUTOTUNE_STATE_ADDR = 32, 
		/// <summary>
		/// ["F9.1","Autotune Autotune_PosKp Addr"],  0x310 write only */
		/// </summary>
		TUNE_AUTOTUNE_POSKP_ADDR = 33, 
		/// <summary>
		/// ["F9.2","Autotune Autotune_KV Addr"],  0x320 write only!!! */
		/// </summary>
		TUNE_AUTOTUNE_KV_ADDR = 34,
		/// <summary>
		/// ["F9.3","Autotune Autotune_SpdKp Addr"],  0x330 */
		/// </summary>
		TUNE_AUTOTUNE_SPDKP_ADDR = 35, 
		/// <summary>
		/// ["F9.4","Autotune Autotune_SpdKi Addr0"],  0x340 */
		/// </summary>
		TUNE_AUTOTUNE_SPDKI_ADDR = 36, 
		/// <summary>
		/// ["F9.5","Autotune Autotune_TF Addr"],  0x350 */
		/// </summary>
		TUNE_AUTOTUNE_TF_ADDR = 37, 

		/// <summary>
		/// ["F9.6","Autotune Autotune_AF Addr"],  0x360 */
		/// </summary>
		TUNE_AUTOTUNE_AF_ADDR = 38, 
		/// <summary>
		/// ["F9.7","Autotune Autotune_Notch1 Addr"],  0x370 */
		/// </summary>
		TUNE_AUTOTUNE_NOTCH1_ADDR = 39, 
		/// <summary>
		/// ["F9.8","Autotune Autotune_Notch2 Addr"], 0x371 */
		/// </summary>
		TUNE_AUTOTUNE_NOTCH2_ADDR = 40, 
		/// <summary>
		/// ["F9.9","Autotune Autotune_Notch3 Addr"], 0x373 */
		/// </summary>
		TUNE_AUTOTUNE_NOTCH3_ADDR = 41, 
		/// <summary>
		/// ["F10.0","ACC TIME 0 Addr"],  0x05A0 */
		/// </summary>
		TUNE_ACC_TIME0_ADDR = 42, 
		/// <summary>
		/// ["F10.1","EVEN TIME 0 Addr"],  0x05A1 */
		/// </summary>
		TUNE_EVEN_TIME0_ADDR = 43, 
		/// <summary>
		/// ["F10.2","MAX SPD 0 Addr"],  0x05A2 */
		/// </summary>
		TUNE_MAX_SPD0_ADDR = 44, 
		/// <summary>
		/// ["F10.3","ACC TIME 1 Addr"],  0x05A3 */
		/// </summary>
		TUNE_ACC_TIME1_ADDR = 45, 
		/// <summary>
		/// ["F10.4","EVEN TIME 1 Addr"],  0x05A4 */
		/// </summary>
		TUNE_EVEN_TIME1_ADDR = 46, 
		/// <summary>
		/// ["F10.5","MAX SPD 1 Addr"]  0x05A5 */
		/// </summary>
		TUNE_MAX_SPD1_ADDR = 47,


		/// <summary>
		/// Jalvador FW update bin file name
		/// </summary>
		FW_UPDATE_DSP_FILE_NAME = 48,
		/// <summary>
		/// Jalvador FW bin file passord
		/// </summary>
		FW_UPDATE_DSP_PSWD = 49,
		/// <summary>
		/// Jalvador FW bin file filter
		/// </summary>
		FW_UPDATE_DSP_FILTER = 50,
		/// <summary>
		/// Jalvador FW update FPGA bin file name
		/// </summary>
		FW_UPDATE_FPGA_FILE_NAME = 51,
		/// <summary>
		/// Jalvador FW FPGA bin file passord
		/// </summary>
		FW_UPDATE_FPGA_PSWD = 52,
		/// <summary>
		/// Jalvador FW FPGA bin file filter
		/// </summary>
		FW_UPDATE_FPGA_FILTER = 53,
		/// <summary>
		/// Indicates if the device restarts by itself after a firmware update.
		/// </summary>
		FW_UPDATE_DEVICE_AUTO_RESTARTS = 54,
		/// <summary>
		/// Jalvador FW PJog status address                              
		/// </summary>
		PJOG_STATE_ADDR = 55, // 0x713
		/// <summary>
		/// Indicates if Jalvador FW update requires device restart or not.    
		/// </summary>
		FW_UPDATE_DSP_NEED_RESTART = 56,
		/// <summary>
		/// Indicates if Jalvador FPGA FW update requires device restart or not.    
		/// </summary>
		FW_UPDATE_FPGA_NEED_RESTART = 57,
		/// <summary>
		/// The encoder Counts per Revolution.
		/// </summary>
		ENCODER_COUNTS_PER_REV = 58,
		/// <summary>
		/// The encoder-Abs Counts per Revolution.
		/// </summary>
		ENCODER_ABS_COUNTS_PER_REV = 59,

		/// <summary>
		/// Scope buffer base address
		/// </summary>
		SCOPE_BUFFER_ADDRESS = 60,

		/// <summary>
		/// Scope buffer request offset address in the scope buffer
		/// </summary>
		SCOPE_BUFFER_REQUEST_OFFSET_ADDRESS = 61,

		/// <summary>
		/// Scope buffer requested size
		/// </summary>
		SCOPE_BUFFER_REQUEST_SIZE_ADDRESS = 62,

		/// <summary>
		/// Scope buffer maximum size
		/// </summary>
		SCOPE_BUFFER_REQUSET_MAX_SIZE = 63,
		/// <summary>
		/// Encoder Hardware Model ID
		/// </summary>
		ENCODER_HW_INFO = 64,
		/// <summary>
		/// Register that takes the start offset of a block read from data memory (the scope buffer)
		/// </summary>
		DataMemoryModbusRegisterBase = SCOPE_BUFFER_REQUEST_OFFSET_ADDRESS,
		/// <summary>
		/// Register that takes the size of a block read from data memory (the scope buffer)
		/// </summary>
		DataMemoryModbusRegisterCount = SCOPE_BUFFER_REQUEST_SIZE_ADDRESS,

		// The info objects the drive plug-ins name that no number in the tree gives: values of this
		// build's own (0xF001 and up), to be replaced by the drives' own numbers where those are known.
		/// <summary>Drive part number (DX5)</summary>
		iPartNumber = 0xF001,
		/// <summary>Firmware status (DX5)</summary>
		iFWStatus = 0xF002,
		/// <summary>Hardware status (DX5)</summary>
		iHWStatus = 0xF003,
		/// <summary>Encoder counts, the resolution the counts per revolution are computed from (DX5)</summary>
		InfoEncoderCounts = 0xF004,
		/// <summary>Total amount of main encoder pulses, the resolution the counts per revolution are computed from (DX3/DX4)</summary>
		TotalAmountOfMainEncoderPulse = 0xF005,
		/// <summary>First register of the drive information text (DX3); FirmwareBranch is its last</summary>
		DriveInfo = 0xF006,
		/// <summary>Firmware branch (DX3)</summary>
		FirmwareBranch = 0xF007,
		/// <summary>First register of the motor information text (DX3); MaxMotorPower is its last</summary>
		MotorInfo = 0xF008,
		/// <summary>Maximum motor power (DX3)</summary>
		MaxMotorPower = 0xF009,
		/// <summary>Installation (DX3)</summary>
		Installation = 0xF00A,
		/// <summary>First register of the active gain text (DX4); ActiveGain_Description is its last</summary>
		ActiveGain = 0xF00B,
		/// <summary>Last register of the active gain text (DX4)</summary>
		ActiveGain_Description = 0xF00C,
		/// <summary>Drive serial number (DX4)</summary>
		SerialNumber = 0xF00D,
		/// <summary>Motor serial number (DX4)</summary>
		MotorSerialNumber = 0xF00E,
		/// <summary>Status code (DX4)</summary>
		StatusCode = 0xF00F,

		// The EtherCAT I/O slices' (047) info fields: their numbers are this build's own values
		/// <summary>
		/// Slice status word
		/// </summary>
		Status = 100,
		/// <summary>
		/// Slice nickname (the name given to the device)
		/// </summary>
		Nickname = 101,
		/// <summary>
		/// Slice version
		/// </summary>
		Version = 102,
		/// <summary>
		/// Slice unique identifier
		/// </summary>
		UUID = 103,
		/// <summary>
		/// Slice model
		/// </summary>
		Model = 104,
	};

	/// <summary>
	///  Represents RalvaTo Drive Monitor values.
	/// </summary>
	public enum RalvaToMonitorConstants : uint
	{
		/// <summary>
		/// Global Monitor State
		/// </summary>
		DRIVE_STATE = 0,
		/// <summary>
		/// Local Monitor State (1) for Need Restart Status
		/// </summary>
		DRIVE_NEED_RESTART_STATE = 1000,
		/// <summary>
		/// Local Monitor State (2) for Scope State
		/// </summary>
		SCOPE_STATE = 2000,

		// The monitors the drive plug-ins name that no number in the tree gives: values of this build's
		// own (0xF001 and up), to be replaced by the drives' own numbers where those are known.
		/// <summary>Drive state of the DX1 (its need-restart flag)</summary>
		iDrvState = 0xF001,
		/// <summary>Drive status word of the DX1 axis</summary>
		DriveStatus = 0xF002,
		/// <summary>The DX5 drive's stop monitor (its need-restart flag)</summary>
		Stop = 0xF003,
		/// <summary>The DX5 axis' first alarm code</summary>
		iAlarm1Code = 0xF004,
		/// <summary>An index no monitor has (the DX4 cable-break protection names it "invalid index")</summary>
		None = 0xF005,
	};

	/// <summary>
	///  Represents RalvaTo Driver Functions Code values.
	///  ******************************************************
	///  ** Test Run
	///  ******************************************************
	///  ["0x41","byte","W","R/W","Alarm clear","Clear the current alarm"], 		
	///  ["0x221","byte","W","R/W","Alarm log clear","Bit0: 1 - Clear alarm log (OP_ID)"], 		
	///  ["0x204","byte","W","R/W","Encoder clear alarm","Clear the current alarm,Bit0: 1 - Clear encoder alarm"], 		
	///  ["0x209","byte","W","R/W","Encoder multi-turn data clear"],  		
	///  ["0x230","byte","W","R/W","The command of clearing the analysis"]              
	///  
	///  ******************************************************
	///  ** Configuration
	///  ******************************************************
	///  Pjog .....
	///  ["0x710", "int16", "R/W",    "16-bit High & Low Resonance", "Inertia ratio handlin command bit to trigger a gain parameters tuning"],
	///  ["0x711", "int16", "RO",      "16-bit High & Low Resonance", "Inertia ratio handling result, 2:ok, 4:in process, other: finished"],
	///  ["0x500", "int16", "R/W",    "16-bit High & Low Resonance", "Writing bit to trigger Pjog, bit1=1:turn on forward jog, bit2=1:turning on reverse jog"],
	///  ["0x713", "int16", "RO",      "16-bit High & Low Resonance", "Showing Pjog status, 0:ready, 1:forward jog is running, 2:reverse jog is running, 3:pjog finished"],
	///  
	///  ******************************************************
	///  ** Tune running
	///  ******************************************************
	///  ["0x720","byte","RW","RW","Online gain switch tuning : 1.Forced FirstGain 2.Extranl Switch 99.TorqueRef 101.Deviation Counter 102.GivenAcceleration 103.SpeedSetting 104.CmdPosAndSpeedDiff 105. Actual Speed 999. Forced SecondGain 10 .Gain Switch When Positioning Completed (Second Gain) "],
	///  ["0x721","byte","RW","WR","Tuning mode switch : 1.Tuingless-Mode, 2.One-Parameter-Autotuning Mode-1, 3.One-Parameter-Autotuning Mode-2,4.Manual Turning Mode-1,5.Manual Turning Mode-2"],
	///  ["0x726","byte","RW","WR","The damping control selection to suppress low-frequency resonance 0.Standard 1.Stable"],
	///  ["0x727","byte","RW","WR","Manual tuning configuration"],
	///  ["0x728","byte","RW","WR","AutoTuning Excutive Command"],
	///  ["0x729","byte","RW","WR","Auto-notch Command"]
	///  
	///  
	///  ******************************************************
	///  ** Manual Tuning
	///  ******************************************************
	///  ["0x9F1", "int32", "R/W",    "Q31 High & Low Resonance", "Position Loop Gain"],
	///  ["0x9F2", "int32", "R/W",    "Q31 High & Low Resonance", "Speed feed forward"],
	///  ["0x9F3", "int32", "R/W",    "Q31 High & Low Resonance", "Speed feed forward filter time constant"],
	///  ["0x9F6", "int32", "R/W",    "Q31 High & Low Resonance", "Model tracking control gain"],
	///  ["0x2F1", "int32", "R/W",    "Q31 High & Low Resonance", "Speed Loop Gain"],
	///  ["0x2F2", "int32", "R/W",    "Q31 High & Low Resonance", "Speed Loop Integration Time Constant"],
	///  ["0x2F3", "int32", "R/W",    "Q31 High & Low Resonance", "Speed Detection Filter"],
	///  ["0x2F6", "int32", "R/W",    "Q31 High & Low Resonance", "Torque Command Filter"],
	///  ["0x2F7", "int16", "R/W",    "16-bit High & Low Resonance", "Notch Filter 1 - Center Frequency"],
	///  ["0x2F8", "int16", "R/W",    "16-bit High & Low Resonance", "Notch Filter 1 - Width"],
	///  ["0x2F9", "int32", "R/W",    "Q31 High & Low Resonance", "Torque Command Second Filter"],
	///  ["0x2FA", "int32", "R/W",    "Q31 High & Low Resonance", "Acceleration Feedforward Filter Time Constant"],
	///  ["0x2FB", "int32", "R/W",    "Q31 High & Low Resonance", "Acceleration Feedforward Gain"],
	///  ["0x5F6", "int16", "R/W",    "16-bit High & Low Resonance", "Anti resonance filter - Frequency"],
	///  ["0x5F7", "int16", "R/W",    "16-bit High & Low Resonance", "Anti resonance filter - Damping"],
	///  ["0x5F8", "int16", "R/W",    "16-bit High & Low Resonance", "Anti resonance filter - Depth"],
	///  ["0x2FC", "int32", "R/W",    "Q31 High & Low Resonance", "1st Speed Reference Gain"],
	///  ["0x2FD", "int32", "R/W",    "Q31 High & Low Resonance", "2nd Speed Reference Gain"],
	///  ["0x2FE", "int32", "R/W",    "Q31 High & Low Resonance", "1st Speed Reference Integration Time Constant"],
	///  ["0x2FF", "int32", "R/W",    "Q31 High & Low Resonance", "2nd Speed Reference Integration Time Constant"],
	///  ["0x2F4", "int32", "R/W",    "Q31 High & Low Resonance", "1st Notch Filter2 - Center Frequency"],
	///  ["0x2F5", "int32", "R/W",    "Q31 High & Low Resonance", "1st Notch Filter2 - Width"],
	///  ["0x30B", "int32", "R/W",    "Q31 High & Low Resonance", "gain switching Threshold"],
	///  ["0x30C", "int32", "R/W",    "Q31 High & Low Resonance", "gain switchingHysteresis"],
	///  ["0x30D", "int32", "R/W",    "Q31 High & Low Resonance", "Second  Speed detection Filter"]
	///  
	///  ******************************************************
	///  ** Scope and Diagnostic	
	///  ******************************************************
	///  [ "0x030B","byte","RW","WR","8-bit Low","Trigger Mode"],
	///  [ "0x030C","byte","RW","RW","16-bit Low","Trigger Threshold"],
	///  [ "0x030D","byte","RW","RW","8-bit Low","Trigger Threshold Type"],
	///  [ "0x0360","byte","RW","R/W","Trigger Level","Trigger Leve"],
	///  [ "0x030E","byte","RW","RW","8-bit Low","Enable/Disable of Scope"],
	///  [ "0x030F","byte","RW","RW","8-bit Low","Sampling Time"],
	///  [ "0x0451~~0x0456","int32","RW","RO","Q31 High & Low Resonance","Scope choice from MO1 to MO6"],
	///  [ "0x0457~~0x045C","int32","RW","RO","Q31 High & Low Resonance","Scope choice from AO1 to AO6"],
	///  [ "0x0461~~0x0466","int32","RW","RO","Q31 High & Low Resonance","Scope choice from MO7 to MO12"],
	///  [ "0x045d~~0x0460,0x0467~~0x046C","int32","RW","RO","Q31 High & Low Resonance","Scope choice from MO13 to MO24"],
	///  [ "0x0360","byte","RW","R/W","LowByte","DO Forced Write-in"],
	///  [ "0x0710","int16","RW","R/W","16-bit High & Low Resonance","Inertia ratio Handling command"],
	///  [ "0x0711","int16","RO","RO","16-bit High & Low Resonance","Inertia ratio handling result"],
	///  [ "0x0500","int16","RW","R/W","16-bit High & Low Resonance","Writing bit to trigger Pjog"],
	///  [ "0x0713","int16","RO","RO","16-bit High & Low Resonance","Showing Pjog status"],
	///  [ "0x0151~~0x0156","int16","RW","RO","16-bit High & Low Resonance","Scope choice from MO1 to MO6"],
	///  [ "0x0157~~0x015C","int16","RW","RO","16-bit High & Low Resonance","Scope choice from AO1 to AO6"],
	///  [ "0x0161~~0x0166","int16","RW","RO","16-bit High & Low Resonance","Scope choice from MO7 to MO12"],
	///  [ "0x015d~~0x0160,0x0167~~0x016C","int16","RW","RO","16-bit High & Low Resonance","Scope choice from MO13 to MO24"]
	/// </summary>
	public enum RalvaToFunctionConstants : uint {

		/************************
		 * Test Run
		 ************************/
		_first = 0,
		/// <summary>
		/// "0x0041","byte","W","R/W","Alarm clear","Clear the current alarm",,  
		/// </summary>
		ClearAlarm = 1, 
		/// <summary>
		///  ["0x0221","byte","W","R/W","Alarm log clear","Bit0: 1 - Clear alarm log (OP_ID)"], 		
		/// </summary>
		ClearAlarmLog = 2, 
		/// <summary>
		/// ["0x0204","byte","W","R/W","Encoder clear alarm","Clear the current alarm,Bit0: 1 - Clear encoder alarm"], 		
		/// </summary>
		ClearEncoderErrors = 3, 
		/// <summary>
		/// ["0x0209","byte","W","R/W","Encoder multi-turn data clear"],  		
		/// </summary>
		ClearEncoderMultiTurn = 4, 
		/// <summary>
		///  ["0x0230","byte","W","R/W","The command of clearing the analysis"]              
		///  ["0x0710","int16","R/W","16-bit High & Low Resonance","Inertia ratio Handling command"], 
		/// </summary>
		INERTIA_CMD_REG_ADDR = 5, 

		/// <summary>
		///  ["0x0500","int16","R/W","16-bit High & Low Resonance","Writing bit to trigger Pjog"],  0x500
		/// </summary>
		TUNE_PJOG_CMD_ADDR = 8,
		/// <summary>
		/// ["0x0430","byte","W","R/W","Running state of Pjog, 0:Ready, 1:Running, 2:Finished"] 0x713
		/// </summary>
		TUNE_PJOG_STATE_ADDR = 9, //0x713
		/// <summary>
		/// ["0x0720","byte","RW","RW","Online gain switch tuning : 1.Forced FirstGain 2.Extranl Switch 99.TorqueRef 101.Deviation Counter 102.GivenAcceleration 103.SpeedSetting 104.CmdPosAndSpeedDiff 105. Actual Speed 999. Forced SecondGain 10 .Gain Switch When Positioning Completed (Second Gain) "],
		/// </summary>
		TUNE_GAIN_SWITCH_EN_ADDR = 17, //0x720
		/// <summary>
		/// 		///  ["0x0721","byte","RW","WR","Tuning mode switch : 1.Tuingless-Mode, 2.One-Parameter-Autotuning Mode-1, 3.One-Parameter-Autotuning Mode-2,4.Manual Turning Mode-1,5.Manual Turning Mode-2"],
		/// </summary>
		TUNE_TUNING_MODE_ADDR = 18, //0x721
		/// <summary>
		/// ["0x0726","byte","RW","WR","The damping control selection to suppress low-frequency resonance 0.Standard 1.Stable"],
		/// </summary>
		TUNE_TUNING_DAMPING_ADDR = 19, //0x726
		/// <summary>
		/// ["0x0727","byte","RW","WR","Manual tuning configuration"],
		/// </summary>
		TUNE_MUNUAL_TUNING_CFG_ADDR = 20,
		/// <summary>
		/// ["0x0728","byte","RW","WR","AutoTuning Excutive Command"],
		/// </summary>
		TUNE_AUTOTUNE_CMD_ADDR = 21, //0x728
		/// <summary>
		/// ["0x0729","byte","RW","WR","Auto-notch Command"]
		/// </summary>
		TUNE_AUTONOTCH_EN_ADDR = 22, /*0x729*/



		/************************
		 * Configuration
		 ************************/
		/// <summary>
		/// 0x0220, write enter/exit advanced params mode
		/// </summary>
		ENTER_ADVANCED_MODE = 32,
		/// <summary>
		/// 0x022F, write 0x7777 to restore all params to factory default.
		/// </summary>
		PARAMETERS_RESTORE_ALL = 33,
		/// <summary>
		/// 0x0231 write 0x1771 to restart device.
		/// </summary>
		SOFTWARE_RESET = 34,
		Reset = SOFTWARE_RESET, // the name the gateways' drive controls (008) use
		/// <summary>
		/// ["0x030E","byte","RW","RW","8-bit Low","Enable/Disable of Scope"], */
		/// </summary>
		SCOPE_ENABLE = 35, 
		/// <summary>
		/// ["0x030B","byte","RW","WR","8-bit Low","Trigger Mode"], 
		/// Gets or sets the value for the scope trigger mode.
		/// </summary>
		SCOPE_TRIGGER_MODE = 36, //0x030B
		/// <summary>
		/// ["0x030C","byte","RW","RW","16-bit Low","Trigger Threshold"],
		/// </summary>
		SCOPE_TRIGGER_THRESHOLD = 37, //0x030C
		/// <summary>
		/// ["0x030D","byte","RW","RW","8-bit Low","Trigger Threshold Type"], */
		/// </summary>
		SCOPE_TRIGGER_THRESHOLD_VALUE_TYPE = 38, //0x030D
		/// <summary>
		/// ["0x030F","byte","RW","RW","8-bit Low","Sampling Time"], */
		/// </summary>
		SCOPE_SAMPLE_TIME = 39, //0x030F
		/// <summary>
		///  ["0x0151~~0x0156","int16","RW","RO","16-bit High & Low Resonance","Scope choice from MO1 to MO6"],**/
		/// </summary>
		SCOPE_CHANNEL_FIRST = 40,
		/// <summary>
		/// ["0x016C","int16","RW","RO","16-bit High & Low Resonance","Scope choice from MO13 to MO24"]
		/// </summary>
		SCOPE_CH_LAST = 55,


		/// <summary>
		/// 	[ "0x095,"int32","RW","WR","Q31 High & Low Resonance","Jog distance , Unit: counts"],
		/// </summary>
		JOG_CMD_ADDR = 0x95,
		/// <summary>
		/// ["0x096","int32","RW","WR","Q31 High & Low Resonance", "jog high speed. Unit : rpmx100"], */
		/// </summary>
		/// 
		JOG_FORWARD_ADDR = 0x96,
		/// <summary>
		/// ["0x097","int32","RW","WR","Q31 High & Low Resonance", "jog low speed . Unit : rpmx100"], */
		/// </summary>
		JOG_BACKWARD_ADDR = 0x97,

		/// <summary>
		/// ["0x0FC,"int32","RW","WR","Q31 High & Low Resonance","Pjog distance , Unit: counts"], */
		/// </summary>
		PJOG_CMD_ADDR = 0xFC,

		/// <summary>
		/// ["0x0168","int16","RW","RO","16-bit High & Low Resonance","Scope choice from MO24 to MO16"]
		/// </summary>
		SAFETY_PARAMETER = 0x168,

		// The functions the drive plug-ins name that no number in the tree gives: values of this build's
		// own (0xF001 and up), to be replaced by the drives' own numbers where those are known.
		/// <summary>Auto-tune (the DX5 load inertia detection)</summary>
		autotune = 0xF001,
		/// <summary>Reads the axis' control mode, the CiA 402 mode of operation (the DX5 tuning)</summary>
		DriveStatusRead = 0xF002,
	}
}
