using System;
using System.Windows;
using System.IO;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Themes
{
    /// <summary>
    /// Loads skin-specific colour range descriptions for tuning displays as raw XML text; the
    /// content is chosen by the current skin each time a property is read.
    /// </summary>
    public static class TuningColorScheme
    {
        /// <summary>
        /// Get the resource uri expected to contain the servo rigidity color description
        /// </summary>
        private static Uri GetServoRigidityColorSchemeResourceUri()
        {
            // The skin id becomes a folder name in the pack URI, so each skin needs its own Themes
            // subfolder holding the range file.
            string skinId = SkinService.Instance.SkinId;
            return new Uri(string.Format("pack://application:,,,/ElbeNor;component/Themes/{0}/ServoRigidityRanges.xml", skinId), UriKind.Absolute);
        }
        /// <summary>
        /// Get the resource uri expected to contain the speed feedforward color description
        /// </summary>
        private static Uri GetSpeedFeedforwardColorSchemeResourceUri()
        {
            string skinId = SkinService.Instance.SkinId;
            return new Uri(string.Format("pack://application:,,,/ElbeNor;component/Themes/{0}/SpeedFeedforwardRanges.xml", skinId), UriKind.Absolute);
        }
        /// <summary>
        /// Read the resource as a string
        /// </summary>
        /// <param name="resource">the resource to load</param>
        /// <returns>the string contents of the resource</returns>
        private static string LoadResource(Uri resource)
        {
            // Application.GetResourceStream returns null for a missing resource, so reading Stream
            // then throws; the getters below turn that into an empty string.
            using (var stream = Application.GetResourceStream(resource).Stream)
            {
                if (stream == null)
                    throw new InvalidOperationException(string.Format(Localizable.StrResourceNoFound_0_, resource.AbsolutePath));

                using (var streamReader = new StreamReader(stream))
                {

                    try
                    {
                        return streamReader.ReadToEnd();
                    }
                    catch (Exception)
                    {
                        // A read failure yields null, unlike the outer getters, which return an
                        // empty string; callers may receive either.
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// The servo rigidity color scheme content for current theme
        /// </summary>
        public static string ServoRigidityColorScheme
        {
            get
            {
                // Any failure to build the URI or load the resource gives an empty string instead
                // of throwing to the caller.
                try
                {
                    return LoadResource(GetServoRigidityColorSchemeResourceUri());
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// The speed feedforward color scheme content for current theme
        /// </summary>
        public static string SpeedFeedforwardColorScheme
        {
            get
            {
                // Same fallback as the servo rigidity scheme: an empty string when loading fails.
                try
                {
                    return LoadResource(GetSpeedFeedforwardColorSchemeResourceUri());
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
