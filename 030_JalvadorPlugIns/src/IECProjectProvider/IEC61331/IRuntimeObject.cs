/*
 * Contract for an object tied to a runtime variable by path and type. It covers subscription,
 * reading and updating the value, forcing a value within a project, and an online ID.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public interface IRuntimeObject
    {
        void Subscribe();
        void Unsubscribe();
        string VariablePath { get; }
        string VariableType { get; }
        string RuntimeValue { get; }
        bool HasRuntimeValue { get; }
        bool CanForceRuntimeValue(string value, IECProject project);
        void ForceRuntimeValue(string value, IECProject project);
        bool UpdateRuntimeValue();
        uint OnlineID { get; set; }
    }
}
