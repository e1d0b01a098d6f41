using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Xml;
using SimulatorForm;
using Xunit;

namespace MC400Simulator.Tests
{
    public class PipeTests
    {
        [Fact]
        public void SettingsAreServedOnTheProcessPipeAs049ReadsThem()
        {
            int port = TestPorts.Free();
            communications_parameters parameters = new communications_parameters();
            Assert.True(parameters.load(TestPorts.Arguments(port)));
            Assert.True(parameters.run_pipe_server());
            try
            {
                // as 049's SimulatorProxy.Refresh reads it
                string xml;
                using (NamedPipeClientStream client = new NamedPipeClientStream(".",
                    string.Format("Jalvador_MC400Simulator_{0}", Process.GetCurrentProcess().Id), PipeDirection.In, PipeOptions.Asynchronous))
                {
                    client.Connect(5000);
                    using (StreamReader reader = new StreamReader(client, Encoding.Unicode))
                    {
                        xml = reader.ReadToEnd();
                    }
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                Assert.Equal("simulator", doc.DocumentElement.Name);
                Assert.Equal(port.ToString(), doc.DocumentElement["mpe_port"].InnerText);
                Assert.Equal("127.0.0.1", doc.DocumentElement["hostname"].InnerText);
                Assert.Equal("127.0.0.1", doc.DocumentElement["ip_address"].InnerText);
            }
            finally
            {
                parameters.stop();
            }
        }
    }
}
