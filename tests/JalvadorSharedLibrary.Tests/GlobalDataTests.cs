using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The project's global data file (types and variables) through its XSD classes and GlobalData.xsd;
    /// GlobalDataManager itself holds a WPF item descriptor, which Mono cannot load.
    /// </summary>
    public class GlobalDataTests
    {
        [Fact]
        public void GlobalVariablesAndDataTypesAreRoundTripped()
        {
            var target = new variable_t { name = "Target", type = "POINT", dimensions = "4", retain = true, api_access = apiaccess_t.read_write, auto_genereted_binding = true };
            var data = new global_t
            {
                types = new types_t
                {
                    types = new object[]
                    {
                        new type_t { Definition = new structure_t { name = "POINT", members = new[] { new baseVariable_t { name = "X", type = "INT" }, new baseVariable_t { name = "Y", type = "INT" } } } },
                        new commentSection_t { text = "modes" },
                        new type_t { Definition = new enumerated_t { name = "MODE", values = new[] { new enumValue_t { name = "IDLE", value = 0 }, new enumValue_t { name = "RUN", value = 2 } } } }
                    },
                    typesElementName = new[] { itemsChoiceType_t.type, itemsChoiceType_t.comment, itemsChoiceType_t.type }
                },
                variables = new variables_t { variables = new object[] { target }, variablesElementName = new[] { itemsChoiceType_t.variable } }
            };

            var serializer = new XmlSerializer(typeof(global_t));
            var text = new StringWriter();
            serializer.Serialize(text, data);
            var xrs = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            using (var s = typeof(global_t).Assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.Global.GlobalData.xsd"))
                xrs.Schemas.Add(System.Xml.Schema.XmlSchema.Read(s, null));
            xrs.ValidationEventHandler += (o, e) => { throw new XmlException(e.Message); };
            global_t read;
            using (var xr = XmlReader.Create(new StringReader(text.ToString()), xrs))
                read = (global_t)serializer.Deserialize(xr);

            Assert.Equal(new[] { itemsChoiceType_t.type, itemsChoiceType_t.comment, itemsChoiceType_t.type }, read.types.typesElementName);
            var point = (structure_t)((type_t)read.types.types[0]).Definition;
            Assert.Equal(new[] { "X", "Y" }, point.members.Select(m => m.name));
            Assert.Equal("modes", ((commentSection_t)read.types.types[1]).text);
            var mode = (enumerated_t)((type_t)read.types.types[2]).Definition;
            Assert.Equal(2, mode.values.Last().value);

            var v = (variable_t)read.variables.variables.Single();
            Assert.Equal(target.global_data_flags, v.global_data_flags);
            Assert.True(v.retain);
            Assert.Equal(apiaccess_t.read_write, v.api_access);
            Assert.True(v.auto_genereted_binding);
            Assert.Equal("4", v.dimensions);
        }

        [Fact]
        public void ChangingAVariablesApiAccessKeepsItsOtherFlags()
        {
            var v = new variable_t { retain = true, api_access = apiaccess_t.read_write, auto_genereted_binding = true };

            v.api_access = apiaccess_t.write;

            Assert.Equal(apiaccess_t.write, v.api_access);
            Assert.True(v.retain);
            Assert.True(v.auto_genereted_binding);
        }
    }
}
