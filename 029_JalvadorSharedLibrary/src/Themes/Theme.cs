/*
 * Declares resource keys for message box background and foreground brushes, one pair each for
 * warning, error, information and question. Each key is a ComponentResourceKey made of the Theme
 * type and a string id, so resources stored under these keys are told apart by type and id
 * together.
 */
using Jalvador.SharedLibrary.Themes.Light;
using System.Windows;

namespace Jalvador.SharedLibrary.Themes
{
    public partial class Theme
    {
        /// <summary>
        /// Each string id equals its field name, e.g. "MsgBoxWarningBkgBrush".
        /// </summary>
        public static readonly ComponentResourceKey MsgBoxWarningBkgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxWarningBkgBrush");
        public static readonly ComponentResourceKey MsgBoxWarningFrgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxWarningFrgBrush");
        public static readonly ComponentResourceKey MsgBoxErrorBkgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxErrorBkgBrush");
        public static readonly ComponentResourceKey MsgBoxErrorFrgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxErrorFrgBrush");
        public static readonly ComponentResourceKey MsgBoxInformationBkgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxInformationBkgBrush");
        public static readonly ComponentResourceKey MsgBoxInformationFrgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxInformationFrgBrush");
        public static readonly ComponentResourceKey MsgBoxQuestionBkgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxQuestionBkgBrush");
        public static readonly ComponentResourceKey MsgBoxQuestionFrgBrush = new ComponentResourceKey(typeof(Theme), "MsgBoxQuestionFrgBrush");
    }
}
