/*
 * Carries one add-element request: target network, connection point index (-1 when unset),
 * left-side flag and allowed element mask.
 */
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    public class AddCellArgs
    {
        public Network? Network { get; set; }
        public int ConnectionPointIndex { get; set; } = -1;
        public bool AddLeft { get; set; }
        public AddElementMask Mask { get; set; }
    }
}
