using SimulatorForm;
using Xunit;

namespace MC400Simulator.Tests
{
    public class ParametersTests
    {
        [Fact]
        public void SwitchesAreParsedAndValid()
        {
            int port = TestPorts.Free();
            communications_parameters parameters = new communications_parameters();

            Assert.True(parameters.load(TestPorts.Arguments(port, "/naggle=0")));

            Assert.Equal(port.ToString(), parameters.read("mpe_port"));
            Assert.Equal("0", parameters.read("nagle"));
            // hostname gives ip_address, kept as the number resolve_hostname makes
            Assert.Equal(System.BitConverter.ToUInt32(new byte[] { 127, 0, 0, 1 }, 0).ToString(), parameters.read("ip_address"));
            // what was not given comes from the table's defaults
            Assert.Equal("10000", parameters.read("hmi_port"));
            Assert.Equal("", parameters.check_parameters());
            Assert.True(parameters.validate_parameters());
        }

        [Fact]
        public void BadPortIsReported()
        {
            communications_parameters parameters = new communications_parameters();
            // 0 leaves the other ports unserved, but the command port must be served
            Assert.True(parameters.load(TestPorts.Arguments(TestPorts.Free(), "/mpe_port=0")));

            Assert.Contains("for parameter mpe_port", parameters.check_parameters());
        }

        [Fact]
        public void PortUsedTwiceIsReported()
        {
            int port = TestPorts.Free();
            communications_parameters parameters = new communications_parameters();
            Assert.True(parameters.load(TestPorts.Arguments(port, "/hmi_port=" + port)));

            Assert.Contains("already used by parameter mpe_port", parameters.check_parameters());
        }
    }
}
