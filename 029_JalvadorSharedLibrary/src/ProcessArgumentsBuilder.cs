/*
 * Accumulates command-line arguments in one StringBuilder, with each argument preceded by a space,
 * so any non-empty result starts with a space. Keys get the prefix, and key-value arguments join
 * key and value with the separator given at construction. Clear empties the buffer for reuse with
 * the same prefix and separator.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// コマンドライン引数をビルドするクラス
    /// </summary>
    public class ProcessArgumentsBuilder
    {
        private readonly string _keyPrefix;
        private readonly string _keyValueSeparator;

        private readonly System.Text.StringBuilder _arguments = new System.Text.StringBuilder();

        public ProcessArgumentsBuilder(string keyPrefix, string keyValueSeparator)
        {
            _keyPrefix = keyPrefix;
            _keyValueSeparator = keyValueSeparator;
        }

        /// <summary>
        /// キーだけの引数を追加
        /// </summary>
        /// <param name="key"></param>
        public void AddKey(string key)
        {
            _arguments.Append(" ");
            _arguments.Append(_keyPrefix + key);
        }

        /// <summary>
        /// キーと値の引数を追加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddValue(string key, string value)
        {
            // Null gives an empty value, leaving only key and separator. Otherwise embedded quotes
            // are doubled and trailing backslashes are doubled, so they cannot escape the closing
            // quote. For example, a"b becomes "a""b", and C:\dir\ becomes "C:\dir\\".
            string v = value == null ? string.Empty : "\"" + value.Replace("\"", "\"\"") + new string('\\', value.Length - value.TrimEnd('\\').Length) + "\"";
            AddKeyValueArgument(key, v);
        }

        /// <summary>
        /// キーと値の引数を追加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddValue(string key, int value)
        {
            // Integers are appended without quotes.
            AddKeyValueArgument(key, value.ToString());
        }

        private void AddKeyValueArgument(string key, string value)
        {
            _arguments.Append(" ");
            _arguments.Append(_keyPrefix);
            _arguments.Append(key);
            _arguments.Append(_keyValueSeparator);
            _arguments.Append(value);
        }

        /// <summary>
        /// コマンドライン引数をStringとして取得する
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _arguments.ToString();
        }

        /// <summary>
        /// コマンドライン引数を初期化する
        /// </summary>
        public void Clear()
        {
            _arguments.Clear();
        }
    }
}
