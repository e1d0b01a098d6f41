/*
 * Contract for a component that generates or removes startup program code and supplies a titled UI
 * panel.
 */
using System.Windows.Controls;

namespace Jalvador.MotionPerfect.StartupProgram
{

    internal interface IStartupProgramModifier
    {
        bool HasExistingCode {  get; }
        bool CanGenerateCode { get; }

        void GenerateCode();

        void RemoveCode();

        Control UIPanel { get; }

        string UITitle { get; }
    }

}
