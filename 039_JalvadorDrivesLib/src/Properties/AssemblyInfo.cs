using System.Runtime.CompilerServices;

// the tests reach the EtherCAT device configuration, which the drive plug-ins use only through the profile generator
[assembly: InternalsVisibleTo("ElbeNor.Tests")]
