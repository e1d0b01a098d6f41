/*
 * Internal contract that turns any object value into a string.
 */
namespace Jalvador.SharedLibrary.ColorTuner
{
  interface ITarget
  {
    string ApplyTarget(object value);
  }
}
