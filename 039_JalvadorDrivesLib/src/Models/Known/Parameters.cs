namespace Jalvador.DrivesLib.Models.Known
{
    /// <summary>
    /// Base of the known-parameter singletons (DX1Parameters, DX4Parameters, DX5Parameters of the drive plug-ins):
    /// parameter numbers are readonly instance fields, read through Instance. These are the numbers the drive
    /// library's own tuning and jog code reads and that the families share.
    /// </summary>
    public class Parameters
    {
        public static Parameters Instance
        {
            get { return _instance; }
        }

        // Numbers the code names: Pn005 and its sub-parameters 2 and 3 (the feed-forward methods), Pn100 (its
        // sub-parameter 3 is the damping selection), Pn106 (moment of inertia), Pn112 (speed feed-forward),
        // Pn121-Pn126 (gain switching) and the jog ramps 306/307 (as on the DX1).
        public readonly int Application_Function_Selections = 5;
        public readonly int Torque_Feed_forward_Method = 2;
        public readonly int Speed_Feed_forward_Method = 3;
        public readonly int Tuning_Function_Selection = 100;
        public readonly int Moment_of_Inertia_Ratio = 106;
        public readonly int Speed_Feed_Forward = 112;
        public readonly int Gain_Switch_Mode = 121;
        public readonly int Gain_Switching_Waiting_Time = 122;
        public readonly int Gain_Switching_Level = 123;
        public readonly int Actual_Speed_Threshold = 124;
        public readonly int Position_Gain_Switching_Time = 125;
        public readonly int Gain_Switching_Hysteresis = 126;
        public readonly int Soft_Start_Acceleration = 306;
        public readonly int Soft_Start_Deceleration = 307;

        // this build's own values below (no file gives them); the tuning editors narrow some to a byte, so they
        // stay under 256
        public readonly int Servo_Rigidity = 130;
        public readonly int Position_Loop_Gain = 140;
        public readonly int Second_Position_Loop_Gain = 141;
        public readonly int Speed_Loop_Gain = 142;
        public readonly int Speed_Loop_Integral_Time = 143;
        public readonly int Second_Speed_Loop_Gain = 144;
        public readonly int Second_Speed_Loop_Integral_Time = 145;
        public readonly int Speed_Feed_Forward_Filter_Time_Constant = 151;
        public readonly int Torque_Feed_Forward = 152;
        public readonly int Torque_Feed_Forward_Filter_Time_Constant = 153;
        public readonly int Model_Following_Control_Gain = 154;
        public readonly int Model_Following_Control_Speed_Feedforward_Coefficient = 155;
        public readonly int Model_Following_Control_Torque_Feedforward_Coefficient = 156;
        public readonly int Anti_Resonance_Frequency_For_Jitter_Suppression = 157;
        public readonly int Speed_Feedback_Filter_Time = 160;
        public readonly int Torque_Reference_Filter_Time_Constant = 161;
        public readonly int Second_Torque_Reference_Filter_Time_Constant = 162;
        public readonly int Forward_Internal_Torque_Limit = 170;
        public readonly int Reverse_Internal_Torque_Limit = 171;
        public readonly int Notch_Filter_Frequency_1 = 180;
        public readonly int Notch_Filter_Depth_1 = 181;
        public readonly int Notch_Filter_Width_1 = 182;
        public readonly int Notch_Filter_Frequency_2 = 183;
        public readonly int Notch_Filter_Depth_2 = 184;
        public readonly int Notch_Filter_Width_2 = 185;
        public readonly int Notch_Filter_Frequency_3 = 186;
        public readonly int Notch_Filter_Depth_3 = 187;
        public readonly int Notch_Filter_Width_3 = 188;
        public readonly int Vibration_Suppression_Frequency = 190;
        public readonly int Vibration_Suppression_Damping = 191;
        public readonly int Position_Deviation_Overflow_Warning_Level = 200;
        public readonly int Position_Deviation_Reset_Level_at_Fully_Closed_loop_Control = 201;

        // this build's own values: the gear, encoder and motor numbers the drive families (DX4, DX5) read
        public readonly int Application_Function_Selections_2 = 6;
        public readonly int Gear_Absolute_Encoder_Usage = 1;   // a sub-parameter of Application_Function_Selections_2
        public readonly int Gear_Encoder_Type = 210;
        public readonly int Gear_Ratio_Nominator = 211;
        public readonly int Gear_Ratio_Denominator = 212;
        public readonly int Inertia_Detection_Rotations = 220;
        public readonly ushort Motor_Power = 230;
        public readonly ushort Motor_Rated_Torque = 231;
        public readonly ushort Motor_Rated_Current = 232;
        public readonly ushort Motor_Rated_Speed = 233;
        public readonly ushort Motor_Moment_of_Inertia = 234;

        private static Parameters _instance = new Parameters();
    }
}
