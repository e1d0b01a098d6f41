/*
 * Holds two static strings: _safe_true is taken from a nested struct's read-only field and
 * _safe_false is set to null.
 */
namespace msclr
{
    internal struct _detail_class
    {
        public struct dummy_struct
        {
            public static readonly string dummy_string = "";
        }

        public static string _safe_true = dummy_struct.dummy_string;
        public static string _safe_false = null;
    }
}
