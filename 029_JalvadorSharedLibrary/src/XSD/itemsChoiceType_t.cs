namespace Jalvador.SharedLibrary.XSD
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3081.0")]
public enum itemsChoiceType_t {

    /// <remarks/>
    type,

    /// <remarks/>
    variable,

    /// <remarks/>
    comment,

    /// <remarks/>
    task_variable,

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    G = variable,
}
}
