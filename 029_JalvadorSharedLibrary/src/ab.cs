namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A pair of values: s0 is the first, s1 the second.
    /// </summary>
    public struct ab<T0, T1>
    {
        public readonly T0 s0;
        public readonly T1 s1;

        public ab(T0 s0, T1 s1)
        {
            this.s0 = s0;
            this.s1 = s1;
        }
    }
}
