namespace Jalvador.PlugIns.AgileDrive.Models.Known
{
    /// <summary>
    /// Parameter numbers known for the DX5 drive. The scope entries below are sub-indices of one
    /// object, not parameter numbers.
    /// </summary>
    public class DX5Parameters : Jalvador.DrivesLib.Models.Known.Parameters
    {
        public static DX5Parameters Instance
        {
            get { return _instance; }
        }

        //Object 0x2000 - Cable Break detection.
        public readonly int Cable_Break_Detection_Enable = 163; //Enable SubParameter = 1.
        /// <summary>
        /// The comments give the sub-parameter holding each value, 1 for both.
        /// </summary>
        public readonly int Cable_Break_Detection_Timeout = 164; //Timeout SubParameter = 1.

        // Object 0x2001 - DriveScope.
        public readonly int Scope_Enable = 1;
        public readonly int Scope_Status = 2;
        public readonly int Scope_Count = 3;
        public readonly int Scope_Samples = 4;
        public readonly int Scope_Resolution = 5;
        public readonly int Scope_Trigger_Channel = 6;
        public readonly int Scope_Trigger_Value = 7;
        public readonly int Scope_Trigger_Direction = 8;
        public readonly int Scope_Trigger_PreCount = 9;
        public readonly int Scope_Ch0 = 10;
        public readonly int Scope_Ch1 = 11;
        public readonly int Scope_Ch2 = 12;
        public readonly int Scope_Ch3 = 13;
        public readonly int Scope_Ch4 = 14;
        public readonly int Scope_Ch5 = 15;
        public readonly int Scope_Ch6 = 16;
        public readonly int Scope_Ch7 = 17;

        public readonly int Phasing_Result = 1313;
        public readonly int Total_Inertia = 1101;
        public readonly int Total_Inertia_Measurement = 1102;
        public readonly int System_Address = 2065;
        public readonly int Module_Address = 2066;
        public readonly int Enable_Motor = 1121;
        public readonly int Jog_Speed = 1122;
        /// <summary>
        /// IuOffset and IvOffset use the same numbers as on the DX1.
        /// </summary>
        public readonly int IuOffset = 1123;
        public readonly int IvOffset = 1124;
        public readonly int Remote_Local_Control = 1125;
        public readonly int Jog_Start_Stop = 1126;
        public readonly int Phasing_Cmd = 1131;
        public readonly int Auto_Tune_On = 1133;
        public readonly int Auto_Tune_Result = 1134;
        public readonly int Auto_Tune_Progress = 1135;
        public readonly int Stator_Time_Cst = 1240;
        public readonly int Stator_Resistance = 1137;
        public readonly int Stator_Inductance = 1138;
        public readonly int Current_Offset_Cmd = 1139;
        public readonly int Current_Offset_Valid = 1140;
        public readonly int AxisBlink = 1100;
        public readonly int Encoder_Increments = 1323;
        public readonly int Motor_Revolutions = 1324;
        public readonly int Encoder_SingleTurn_Resolution = 880;
        public readonly int Encoder_MultiTurn_Resolution = 881;
        public readonly int PSU_FW_VER = 2069;

        // Numbers the encoder, jog and motor-data code names that nothing in the tree gives: values of
        // this build's own (9001 and up), to be replaced by the drive's own numbers where those are known.
        public readonly int Gear_Ratio_Nominator = 9001;
        public readonly int Gear_Ratio_Denominator = 9002;
        public readonly int Gear_Encoder_Type = 9003;
        public readonly int Application_Function_Selections_2 = 9004;
        /// <summary>
        /// Sub-index of the absolute encoder usage in Application_Function_Selections_2 (this build's own).
        /// </summary>
        public readonly int Gear_Absolute_Encoder_Usage = 1;
        public new readonly int Soft_Start_Acceleration = 9005;
        public new readonly int Soft_Start_Deceleration = 9006;
        public readonly int Motor_Power = 9007;
        public readonly int Motor_Rated_Torque = 9008;
        public readonly int Motor_Rated_Current = 9009;
        public readonly int Motor_Rated_Speed = 9010;
        public readonly int Motor_Moment_of_Inertia = 9011;
        public readonly int Tuning_Function_Selection = 9012;

        private static DX5Parameters _instance = new DX5Parameters();
    }
}
