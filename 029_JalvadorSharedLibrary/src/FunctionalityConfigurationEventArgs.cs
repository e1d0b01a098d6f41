using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Tells that a functionality's configuration changed. When the event is passed on, the
    /// original sender travels in OriginalSender.
    /// </summary>
    public class FunctionalityConfigurationEventArgs : EventArgs
    {
        public FunctionalityConfigurationEventArgs(IFunctionalityConfiguration functionalityConfiguration, IFunctionalityAccessibilityCheck functionalityAccessibility)
            : this(null, functionalityConfiguration, functionalityAccessibility)
        {
        }

        public FunctionalityConfigurationEventArgs(object originalSender, IFunctionalityConfiguration functionalityConfiguration, IFunctionalityAccessibilityCheck functionalityAccessibility)
        {
            OriginalSender = originalSender;
            FunctionalityConfiguration = functionalityConfiguration;
            FunctionalityAccessibility = functionalityAccessibility;
        }

        public object OriginalSender { get; private set; }
        public IFunctionalityConfiguration FunctionalityConfiguration { get; private set; }
        public IFunctionalityAccessibilityCheck FunctionalityAccessibility { get; private set; }
    }
}
