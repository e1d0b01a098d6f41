namespace Jalvador.HMI.Comm
{
    /// <summary>
    /// The key codes a casing's pendant keys send to the client (CaseFormBase's button table), as
    /// 028's casing numbers them: the left column 0-6, stop 7, start 8, the axis keys 9-20 (J = minus,
    /// K = plus), second/F1/F2 21-23, then motion, robot, jog, feed override, step override and
    /// speed -/+ 24-30.
    /// </summary>
    public static class ScanCode
    {
        public const int PP1 = 0;
        public const int PP2 = 1;
        public const int PP3 = 2;
        public const int PP4 = 3;
        public const int PP5 = 4;
        public const int PP6 = 5;
        public const int DEL = 6;
        public const int J7 = 7;
        public const int J8 = 8;
        public const int J1 = 9;
        public const int K1 = 10;
        public const int J2 = 11;
        public const int K2 = 12;
        public const int J3 = 13;
        public const int K3 = 14;
        public const int J4 = 15;
        public const int K4 = 16;
        public const int J5 = 17;
        public const int K5 = 18;
        public const int J6 = 19;
        public const int K6 = 20;
        public const int J = 21;
        public const int Slot = 22;
        public const int Disp = 23;
        public const int Status = 24;
        public const int Mode = 25;
        public const int Print = 26;
        public const int FOVR = 27;
        public const int ROVR = 28;
        public const int VMinus = 29;
        public const int VPlus = 30;
    }
}
