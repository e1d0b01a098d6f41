/*
 * Callback given the parameter block and the single parameter that was updated.
 */
namespace Jalvador.SharedLibrary
{
  public delegate void ParamUpdatedDelegate(IParamBlock block, ParamInfo param);
}
