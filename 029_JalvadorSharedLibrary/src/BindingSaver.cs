/*
 * Detaches a binding from a dependency property on construction and restores it on Dispose, for
 * use in a using block while the property is set directly.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  public class BindingSaver : IDisposable
  {
    private DependencyObject _obj;
    private DependencyProperty _prop;
    private BindingBase _binding;

    public BindingSaver(DependencyObject obj, DependencyProperty prop)
    {
      if (obj == null)
        throw new ArgumentNullException(nameof (obj));
      this._obj = obj;
      if (prop == null)
        throw new ArgumentNullException(nameof (prop));
      this._prop = prop;
      // When no binding is present, nothing is cleared and Dispose does nothing.
      this._binding = BindingOperations.GetBindingBase(obj, prop);
      if (this._binding == null)
        return;
      BindingOperations.ClearBinding(obj, prop);
    }

    public void Dispose()
    {
      if (this._binding == null)
        return;
      BindingOperations.SetBinding(this._obj, this._prop, this._binding);
      // Clearing the saved binding makes a second Dispose a no-op.
      this._binding = (BindingBase) null;
    }
  }
}
