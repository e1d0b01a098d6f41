/*
 * Export kinds for a profile, with numbers fixed explicitly from 0 to 3.
 */
namespace Jalvador.ProfilesLib
{
    #region [OutputType enumeration] for different exports of
    public enum OutputType
    {
        Points = 0,
        Formulae = 1,
        FlexLink = 2,
        CamLink = 3,
    }
    #endregion
}
