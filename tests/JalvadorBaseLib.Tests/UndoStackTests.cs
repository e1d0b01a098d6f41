using System.Collections.Generic;
using Jalvador.BaseLib;
using Xunit;

namespace JalvadorBaseLib.Tests
{
    public class UndoStackTests
    {
        [Fact]
        public void GroupIsUndoneAsOneAndRedoneInRecordingOrder()
        {
            var log = new List<string>();
            var stack = new UndoStack { IsCollecting = true };
            IUndoAction Step(string n) => new SimpleUndoAction(n, () => log.Add("undo " + n), () => log.Add("redo " + n));

            stack.AddAction(Step("a"));
            using (new UndoGroupScope(stack, "move"))
            {
                stack.AddAction(Step("b"));
                stack.AddAction(Step("c"));
            }
            using (new UndoStack.UndoStackIsCollectingScope(false, stack))
            {
                stack.AddAction(Step("ignored"));
            }
            Assert.True(stack.IsCollecting);
            Assert.Equal("move", ((INamed)stack.FirstToUndo).Name);

            stack.UndoLast();
            Assert.Equal(new[] { "undo c", "undo b" }, log);
            stack.UndoLast();
            Assert.False(stack.CanUndo);
            stack.RedoLast();
            stack.RedoLast();
            Assert.Equal(new[] { "undo c", "undo b", "undo a", "redo a", "redo b", "redo c" }, log);
            Assert.False(stack.CanRedo);
        }

        [Fact]
        public void UndoIsRefusedWhileAGroupIsOpen()
        {
            int undone = 0;
            var stack = new UndoStack { IsCollecting = true };
            stack.AddAction(new SimpleUndoAction("a", () => undone++, null));
            using (new UndoGroupScope(stack, "open"))
            {
                stack.UndoLast();
                Assert.Equal(0, undone);
            }
            stack.UndoLast();
            Assert.Equal(1, undone);
        }
    }
}
