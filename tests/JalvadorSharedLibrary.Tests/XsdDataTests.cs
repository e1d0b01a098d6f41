using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// Controller and drive data written and read through the XSD classes, validated by the schemas the
    /// library embeds, added in the order its readers add them (ParameterRepository itself holds a WPF
    /// ResourceDictionary, which Mono cannot load).
    /// </summary>
    public class XsdDataTests
    {
        static T RoundTrip<T>(T data, params string[] schemas)
        {
            var serializer = new XmlSerializer(typeof(T));
            var text = new StringWriter();
            using (var xw = XmlWriter.Create(text))
                serializer.Serialize(xw, data);

            var xrs = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            var asm = typeof(deviceData_t).Assembly;
            foreach (var name in schemas)
                using (var s = asm.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData." + name))
                    xrs.Schemas.Add(System.Xml.Schema.XmlSchema.Read(s, null));
            xrs.ValidationEventHandler += (o, e) => { throw new XmlException(e.Message); };
            using (var xr = XmlReader.Create(new StringReader(text.ToString()), xrs))
                return (T)serializer.Deserialize(xr);
        }

        [Fact]
        public void ControllerStaticDataIsWrittenAndReadBackAgainstItsSchemas()
        {
            var data = new controllerStaticData_t { Name = "MC-Test", NameSpecified = true, ID = 464, IDSpecified = true };

            var read = RoundTrip(data, "ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd",
                "ControllerData.Static.ProductData.xsd");

            Assert.Equal("MC-Test", read.Name);
            Assert.True(read.IDSpecified);
            Assert.Equal(464, read.ID);
            Assert.False(read.ProductNumberSpecified);
        }

        [Fact]
        public void ControllerTableSizeOf160000ReadsBackUnchanged()
        {
            var data = new controllerStaticData_t { Memory = new memoryConfig_t { MaxTableEntries = 160000, MaxTableEntriesSpecified = true }, MemorySpecified = true };

            var read = RoundTrip(data, "ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd",
                "ControllerData.Static.ProductData.xsd");

            Assert.Equal(160000u, read.Memory.MaxTableEntries);
        }

        [Fact]
        public void DriveDataKeepsItsParametersTypesAndLimits()
        {
            var drive = new driveData_t
            {
                Name = "Drive",
                vendorID = 0x539,
                Type = deviceType_t.IEC61800_Drive_EtherCAT,
                parameters = new[]
                {
                    new deviceParameter_t { name = "Speed", number = 7, dataType = paramDataType_t.INT16, type = deviceParameterType_t.Monitor,
                        access = readWriteAccess_t.ReadOnly, Item = new intValue_t { min = -10, max = 10 } },
                    new deviceParameter_t { name = "Gain", number = 8 }
                }
            };

            var read = RoundTrip(drive, "RefSchemas.DiagramData.xsd", "RefSchemas.Descriptions.xsd", "DriveData.UnifiedDriveData.xsd",
                "ControllerFirmware.controller_firmware.xsd");

            Assert.Equal(0x539u, read.vendorID);
            Assert.Equal(deviceType_t.IEC61800_Drive_EtherCAT, read.Type);
            var speed = read.parameters[0];
            Assert.Equal(paramDataType_t.INT16, speed.dataType);
            Assert.Equal(deviceParameterType_t.monitor, speed.type);
            Assert.Equal(readWriteAccess_t.read, speed.access);
            Assert.Equal(10, ((intValue_t)speed.Item).max);
            // a parameter left at its defaults reads back with them
            Assert.Equal(paramDataType_t.@uint, read.parameters[1].dataType);
            Assert.True(read.parameters[1].showable);
        }

        [Fact]
        public void AnAdvancedParameterWithoutAMaskKeepsTheFullMaskWhenReadBack()
        {
            var drive = new driveData_t
            {
                Name = "Drive",
                parameters = new[] { new deviceParameter_t { name = "Gain", number = 8, isAdvancedParameter = true } }
            };

            var read = RoundTrip(drive, "RefSchemas.DiagramData.xsd", "RefSchemas.Descriptions.xsd", "DriveData.UnifiedDriveData.xsd",
                "ControllerFirmware.controller_firmware.xsd");

            Assert.Equal(-1, read.parameters[0].advancedAccessMask);
        }

        [Fact]
        public void AnEnumListGivesTheValuesOfItsFirstAndLastEntriesAsMinAndMax()
        {
            var list = new enumList_t { @enum = new[] { new enumEntry_t { value = 2, name = "Off" }, new enumEntry_t { value = 9, name = "On" } } };

            Assert.Equal("2", list.minAsString);
            Assert.Equal("9", list.maxAsString);
        }
    }
}
