/*
 * Callback told which parameter block was updated.
 */
namespace Jalvador.SharedLibrary
{
  public delegate void ParamBlockUpdatedDelegate(IParamBlock block);
}
