/*
 * Supplies two WPF styles: one for normal items and one for items in a package.
 */
using System.Windows;

namespace Jalvador.SharedLibrary.Interfaces
{
  public interface IItemStyleFactory
  {
    Style ItemStyleNormal { get; }
    Style ItemStyleInPackage { get; }
  }
}
