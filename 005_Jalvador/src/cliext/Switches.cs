/*
 * Holds one mutable, process-wide static flag that starts out true.
 */
namespace cliext {
    internal struct Switches {
        public static bool value = true;
    }
}
