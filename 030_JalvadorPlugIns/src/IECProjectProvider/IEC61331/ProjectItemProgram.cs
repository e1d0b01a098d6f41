/*
 * Enumerates the IEC 61131-3 program languages and the execution kinds: main, subprogram or UDFB.
 */
using System.Xml.Schema;


namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public enum ProgramType
    {
        SFC,
        ST,
        FBD,
        LD,
        IL
    }

    public enum ProgramExecutionType
    {
        Main,
        SubProgram,
        UDFB
    }
}
