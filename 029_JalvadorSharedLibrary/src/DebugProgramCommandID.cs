namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Debug commands have explicit values, so the numbers stay fixed if members are reordered.
    /// </summary>
    public enum DebugProgramCommandID
    {
        Run                     = 0,
        Stop                    = 1,
        Step                    = 2,
        StepInto                = 3,
        SetLine                 = 4,
        /// <summary>The IEC plug-in's ST editor names; StepOut and Pause are this build's own values.</summary>
        StepOver                = Step,
        StepIn                  = StepInto,
        StepOut                 = 5,
        Pause                   = 6,
    }
}
