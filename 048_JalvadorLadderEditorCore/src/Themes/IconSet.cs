/*
 * Declares icon resource keys for the ladder editor by extending the shared IconSet with three
 * static ResKey fields, each built from a key name, this type, two integers and a list of integer
 * and image file pairs.
 */
using System;
using System.Windows;

namespace Jalvador.LadderEditorCore.Themes
{
    public class IconSet : Jalvador.Themes.IconSet
    {
        public static readonly ResKey Plus = new ResKey("Plus", typeof(IconSet), 16, 16, new[]
        {
            new Tuple<int, string>(96, "Plus16.png"),
            new Tuple<int, string>(134, "Plus.svg")
        });

        public static readonly ResKey Minus = new ResKey("Minus", typeof(IconSet), 16, 16, new[]
        {
            new Tuple<int, string>(96, "Minus16.png"),
            new Tuple<int, string>(134, "Minus.svg")
        });

        public static readonly ResKey ShowOnlyFirstLine16 = new ResKey("ShowOnlyFirstLine16", typeof(IconSet), 16, 16, new[]
        {
            new Tuple<int, string>(96, "ShowOnlyFirstLine16.png"),
            new Tuple<int, string>(144, "ShowOnlyFirstLine24.png"),
            new Tuple<int, string>(201, "ShowOnlyFirstLine.svg")
        });

    }
}
