using System.Collections.Generic;
using Jalvador.DrivesLib.Models;
using Xunit;

namespace ElbeNor.Tests
{
    /// <summary>
    /// The drive's state rolls up the states of its modules: a module's own change reaches the drive state's listeners.
    /// </summary>
    public class ModuleStateTests
    {
        [Fact]
        public void ChildEnabledAgain_RaisesIsDisabledOnParent()
        {
            var parent = new ModuleState();
            var child = parent.AddChildState();
            parent.UpdateIsDisabled(true);
            var raised = new List<string>();
            parent.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            child.UpdateIsDisabled(false);

            Assert.False(parent.IsDisabled);
            Assert.Contains(nameof(ModuleState.IsDisabled), raised);
        }
    }
}
