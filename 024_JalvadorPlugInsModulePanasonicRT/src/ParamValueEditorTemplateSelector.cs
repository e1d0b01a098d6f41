/*
 * Chooses the editor template for a parameter value from the runtime type of its Info.Item: ranged
 * values get a range editor, enumList_t values an enum editor, and anything else a free-text
 * editor. Templates are found by resource key through the container's resource lookup, so the keys
 * must be reachable from the container.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// ParamValue用のテンプレートセレクタ
    /// </summary>
    public class ParamValueEditorTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// データテンプレート選択処理
        /// </summary>
        /// <param name="item">ParamValue</param>
        /// <param name="container">テンプレートを適用する要素</param>
        /// <returns>選択されたデータテンプレート</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // TryFindResource exists only on FrameworkElement, so other containers get no
            // template.
            FrameworkElement element = container as FrameworkElement;
            if (element == null)
            {
                return null;
            }

            var pval = item as ParamValue;
            if (pval == null)
            {
                // ParamValueじゃなければテンプレート返さず終了
                return null;
            }

            // ParamValue セレクタ
            Jalvador.SharedLibrary.XSD.valueInfo_i valInfo = pval.Info.Item as Jalvador.SharedLibrary.XSD.valueInfo_i;
            // Items that are not valueInfo_i skip both checks and fall through to free text.
            if (valInfo != null)
            {
                var valtype = pval.Info.Item.GetType();
                // The `1 suffix names the one-parameter generic interface, so any type argument
                // matches; this check runs before the enum check.
                if (valtype.GetInterface("valueRange_i`1") != null)
                {
                    // 上下限ありパラメータ
                    // テンプレートが見つかったらそれを返す
                    return element.TryFindResource("dtValueTextEditorWithRange") as DataTemplate;
                }
                else
                {
                    // Exact type comparison, so subclasses of enumList_t get the free-text editor.
                    if (valtype == typeof(Jalvador.SharedLibrary.XSD.enumList_t))
                    {
                        // 列挙型パラメータ
                        return element.TryFindResource("dtValueTextEditorEnum") as DataTemplate;
                    }

                }
            }

            // どれでもない場合は自由テキスト入力用テンプレートを返す
            return element.TryFindResource("dtValueTextEditor") as DataTemplate;
        }

    }

}
