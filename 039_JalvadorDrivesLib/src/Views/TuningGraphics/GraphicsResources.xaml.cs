/*
 * Provides a resource dictionary built from its XAML, with a lazily created shared instance kept
 * per thread.
 */
using System;
using System.Windows;

namespace Jalvador.DrivesLib.Views.TuningGraphics
{
   /// <summary>
   /// Interaction logic for GraphicsResources.xaml
   /// </summary>
   public partial class GraphicsResources : ResourceDictionary
   {
      /// <summary>
      /// Because of ThreadStatic, each thread starts with null and creates its own instance on
      /// first access.
      /// </summary>
      [ThreadStatic]
      private static GraphicsResources _instance;

      public GraphicsResources()
      {
         InitializeComponent();
      }

      public static GraphicsResources Instance
      {
         get
         {
            if(_instance == null)
            {
               _instance = new GraphicsResources();
            }

            return _instance;
         }
      }
   }
}
