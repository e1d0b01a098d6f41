using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The axes' parameter updates as the controller's axis fetcher applies them (OnAxisParamUpdated, which the axes'
    /// block calls for each changed value) to the controller's axes, made from the first assignable axis on as InitAxes
    /// makes them.
    /// </summary>
    public class AxisParamsTests
    {
        private const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;

        private class AxisParam : ParamInfo
        {
            public AxisParam(string alias, int axisIndex, string value) : base(alias, axisIndex)
            {
                Value = value;
            }
        }

        [Fact]
        public void AnUpdateForAnAxisGoesToThatAxisWhenTheAxesStartPastZero()
        {
            var controller = (Controller)FormatterServices.GetUninitializedObject(typeof(Controller));
            var axes = new ObservableCollectionEx<Axis>();
            for (int axisIndex = 1; axisIndex < 4; axisIndex++)
                axes.Add(new Axis(axisIndex, controller));
            typeof(Controller).GetField("_axes", Field).SetValue(controller, axes);

            Type fetcherType = typeof(Controller).GetNestedType("AxisInfoFetcher", BindingFlags.NonPublic);
            object fetcher = Activator.CreateInstance(fetcherType, controller);
            fetcherType.GetMethod("OnAxisParamUpdated", Field).Invoke(fetcher, new object[] { null, new AxisParam("ATYPE", 2, "44") });

            Assert.Equal(new[] { "1:0", "2:44", "3:0" }, axes.Select(a => a.Index + ":" + a.Type));
        }
    }
}
