/*
 * Three trigger repeat modes, numbered 0 to 2 in declaration order.
 */
namespace Jalvador.PlugIns.OscilloscopeTool {
    public enum TriggerRepeatMode {
        Single,
        MultiTrigger,
        Continuous
    }
}
