/*
 * Singleton table of DX5 parameter numbers, read through Instance by the functions and tuning code
 * of this plug-in. Members not declared here, such as Gain_Switch_Mode and
 * Tuning_Function_Selection used by TuningContext, resolve through the inherited Parameters type.
 * StatorResistanceCalculation matches these numbers against a parameter's Index, while
 * TuningContext matches them against Info.number.
 */
namespace Jalvador.PlugIns.AgileDrive.Models.Known
{
    public class DX5Parameters : Jalvador.DrivesLib.Models.Known.Parameters
    {
        public static DX5Parameters Instance
        {
            get { return _instance; }
        }

        //Object 0x2000 - Cable Break detection.
        public readonly int Cable_Break_Detection_Enable = 163; //Enable SubParameter = 1.
        public readonly int Cable_Break_Detection_Timeout = 164; //Timeout SubParameter = 1.

        // Object 0x2001 - DriveScope.
        public readonly int Scope_Enable = 1;
        /// <summary>
        /// The scope entries run from 1 to 17 in sequence, below every other value in this table,
        /// all of which are above 100.
        /// </summary>
        public readonly int Scope_Status = 2;
        public readonly int Scope_Count = 3;
        public readonly int Scope_Samples = 4;
        public readonly int Scope_Resolution = 5;
        public readonly int Scope_Trigger_Channel = 6;
        public readonly int Scope_Trigger_Value = 7;
        public readonly int Scope_Trigger_Direction = 8;
        public readonly int Scope_Trigger_PreCount = 9;
        /// <summary>
        /// The eight channel entries, Ch0 to Ch7, take numbers 10 to 17 in order.
        /// </summary>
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
        public readonly int IuOffset = 1123;
        public readonly int IvOffset = 1124;
        public readonly int Remote_Local_Control = 1125;
        public readonly int Jog_Start_Stop = 1126;
        public readonly int Phasing_Cmd = 1131;
        /// <summary>
        /// Auto_Tune_On, Auto_Tune_Result and Auto_Tune_Progress drive the stator resistance
        /// procedure, which then reads Stator_Resistance and Stator_Inductance below.
        /// </summary>
        public readonly int Auto_Tune_On = 1133;
        public readonly int Auto_Tune_Result = 1134;
        public readonly int Auto_Tune_Progress = 1135;
        public readonly int Stator_Time_Cst = 1240;
        /// <summary>
        /// Stator_Resistance and Stator_Inductance are cast to UInt16 when the result editor is
        /// built. Both fit, as does every number here, the largest being 2069.
        /// </summary>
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

        /// <summary>
        /// Created once at type initialization, so Instance never returns null.
        /// </summary>
        private static DX5Parameters _instance = new DX5Parameters();
    }
}
