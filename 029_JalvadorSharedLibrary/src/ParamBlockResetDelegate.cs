/*
 * Callback told which parameter block was reset.
 */
namespace Jalvador.SharedLibrary
{
  public delegate void ParamBlockResetDelegate(IParamBlock block);
}
