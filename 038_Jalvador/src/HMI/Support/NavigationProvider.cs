namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Target states that a control passes to its style provider (StyleProviderDelegate2); the
    /// other controls pass 0, the style for the panel they are shown on.
    /// </summary>
    static class NavigationProvider
    {
        public static class CustomStyles
        {
            public const byte For_Mobile = 0;   // this build's own value
        }
    }
}
