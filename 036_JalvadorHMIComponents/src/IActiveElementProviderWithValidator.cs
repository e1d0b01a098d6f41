namespace Jalvador.HMIComponents
{
    using Jalvador.BaseLib;
    using Jalvador.TGDLib;

    /// <summary>
    /// The base interface for view models that provide an active element with validators.
    /// </summary>
    public interface IActiveElementProviderWithValidator : IActiveElementProvider
    {
        /// <summary>
        /// Get the validator instance for the active element provider.
        /// </summary>
        IValidatorContext Validator { get; }
    }
}
