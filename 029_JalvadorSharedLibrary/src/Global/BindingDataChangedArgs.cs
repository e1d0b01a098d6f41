
/*
 * Event data pairing the bound object with the kind of global-data modification that happened.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class BindingDataChangedArgs
    {
        public object BindingTarget { get; set; }
        public GlobalDataManager.ModificationType ModificationType { get; set; }
    }
}
