using System.Runtime.CompilerServices;

// The compact casing (006) lays out its form with this casing's BmpArea* controls.
[assembly: InternalsVisibleTo("JalvadorHMICasingCompact")]
