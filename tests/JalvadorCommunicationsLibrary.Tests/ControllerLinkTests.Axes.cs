using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Xunit;

namespace JalvadorCommunicationsLibrary.Tests
{
    /// <summary>
    /// The axis parameters that 049's axis parameters tool reads, by the parameter block its ParamBlockHandler defines.
    /// </summary>
    public partial class ControllerLinkTests
    {
        // the tool's rows: every parameter that 029's AxisParametersLayout.xml names
        private static string[] LayoutParameters()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XMLData", "AxisParametersLayout", "AxisParametersLayout.xml");
            XNamespace ns = "belladex:axisparameterslayout";
            return XDocument.Load(file).Descendants(ns + "Param").Select(p => (string)p.Attribute("Name")).ToArray();
        }

        [Fact]
        public void AnAxisBlockOfEveryParameterOfTheLayoutIsDefinedAndRead()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();
            string[] names = LayoutParameters();

            // more names than one command line holds: the block is defined, then appended to
            Assert.True(PRMBLK.ExecuteSetItems(queue, 0, new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.Axis, names), false, context), context.Error.ErrorString);
            PRMBLK.ItemValue_t[] values = null;
            Assert.True(PRMBLK.ExecuteGetValuesForAxes(queue, 0, true, ref values, context, 1), context.Error.ErrorString);
            Assert.Equal(names.Length, values.Count(v => v.paramIndex >= 0));
            Assert.Equal("-1", values[Array.IndexOf(names, "FWD_IN")].value);
        }
    }
}
