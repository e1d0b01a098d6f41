namespace Jalvador.PlugIns.RecipeSupport
{
	/// <summary>
	/// Delegate to detect name change and do additional processing 
	/// (for example, check on valid C variable naming or IEC variable naming)
	/// </summary>
	public delegate void NameChangingHandler(object sender, NameChangingArgs nameChangingArgs);
}
