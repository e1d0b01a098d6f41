using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class ParameterRegistryTests
    {
        [Fact]
        public void CopyMatchesAFieldWhoseNamesAreListedInTheOtherOrder()
        {
            var source = new ParameterRegistry();
            var from = new ParameterField("DRIVE_FE_LIMIT", "FE_LIMIT", '(', 0, double.MaxValue);
            source.RegisterParameter(from, null);
            from.ValueAsString = "12.5";
            var target = new ParameterRegistry();
            var to = new ParameterField("FE_LIMIT", "DRIVE_FE_LIMIT", '(', 0, double.MaxValue);
            target.RegisterParameter(to, null);

            target.CopyRegisteredParametersValues(source);

            Assert.Equal(12.5, to.Value);
        }
    }
}
