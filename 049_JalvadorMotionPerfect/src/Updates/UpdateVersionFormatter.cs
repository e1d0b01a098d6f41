/*
 * Formats a version with Version.ToString; a null version throws NullReferenceException.
 */
using System;

namespace Jalvador.MotionPerfect.Updates
{
  public static class UpdateVersionFormatter
  {
    public static string FormatUpdateVersion(Version version)
    {
      return version.ToString();
    }
  }
}
