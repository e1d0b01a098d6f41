using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.TGDLib;
using Xunit;

namespace TGDLib.Tests
{
    public class ScriptTextTests
    {
        [Fact]
        public void ReferencesAndArgumentsAreFoundInsideTheGivenRange()
        {
            List<RefSpan> refs = null;
            Assert.Equal(1, Utilities.DetectUiPropRefs("\"\" + %Lamp1.Text%", 0, -1, ref refs));
            Assert.True(Utilities.CanBeSimpleRefName("x = Page1:Lamp2.Value", 4, 17));

            string call = "SetText(Lamp1, 2) ' note";
            List<RefSpan> args;
            Assert.Equal(17, Utilities.DetectScriptFunction(call, 0, -1, "SetText", out args));
            Assert.Equal(new[] { "Lamp1", "2" }, args.ConvertAll(a => a.InnerSubstring(call)));

            Assert.Equal("Speed %Lamp1.Text%", Utilities.EscapeSpecialChars("Speed %Lamp1.Text%", true));
            Assert.Equal("say \"hi\"", Utilities.UnescapeSpecialChars("x = say \"\"hi\"\"", 4));
        }

        [Fact]
        public void FontSizesAndPaddedConstantsReadBackAsWritten()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                string font = Serializers.SerializeFont("Tahoma", 10.5f, FontStyle.Bold);
                Assert.Equal(10.5f, Serializers.FontParameters.FromString(font).Size);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(TypeCode.Boolean, Serializers.DetectConst("x =  true", 3, 6));
            Assert.Equal(TypeCode.String, Serializers.DetectConst("x =  \"on\"", 3, 6));
            Assert.Equal("on", Serializers.GetConstValue("x =  \"on\"", 3, 6));
        }

        [Fact]
        public void AStyleTargetFoundIsReplacedThroughItsPath()
        {
            var setter = new TGDData.Style.EventSetter { ExplicitTarget = "Lamp1" };
            setter.EventData.Name = "Click";
            var style = new TGDData.Style { Name = "Big" };
            style.Setters.Add(setter);

            var search = new Regex("Lamp1");
            var results = new List<FindReplaceResult>();
            style.Find(search, new SearchPath(), null, results, null, true);
            Assert.True(style.Replace(Assert.Single(results).Path, 0, search, "Lamp2", null, "Lamp1", null));
            Assert.Equal("Lamp2", setter.ExplicitTarget);
        }
    }
}
