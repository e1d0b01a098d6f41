/*
 * Turns a set of motion profiles into plottable curve representations, one for each valid
 * component (position, speed, acceleration and jerk) of each profile. Each representation gets a
 * transform cloned from Identity, the name, color key and visibility key supplied for that
 * profile, and a scale setting built from the shared Auto/Min/Max keys. The curve IDs encode both
 * the profile's index and the component. Update rebinds the existing representations to curves
 * whose ID string matches. Dispose releases the representations and empties the transform lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Views.MotionProfile;

public class MultiProfilePointsCurveSource : ICurveSource, IDisposable
{
    /// <summary>
    /// These are the display name, color setting name and visibility setting name for one component
    /// of one curve.
    /// </summary>
    public class CurveComponentViewPropertyNames
    {
        public string DisplayName { get; set; }

        public string CurveColorName { get; set; }

        public string CurveVisibilityName { get; set; }
    }

    /// <summary>
    /// The four component name sets belonging to a single curve.
    /// </summary>
    public class CurveViewPropertyNames
    {
        public CurveComponentViewPropertyNames PositionNames { get; set; }

        public CurveComponentViewPropertyNames SpeedNames { get; set; }

        public CurveComponentViewPropertyNames AccelerationNames { get; set; }

        public CurveComponentViewPropertyNames JerkNames { get; set; }
    }

    /// <summary>
    /// These are the scale setting keys. The constructor passes string literals equal to these
    /// constants to PlotScaleSetting.
    /// </summary>
    public const string s_keyAutoPosition = "AutoPosition";

    public const string s_keyAutoSpeed = "AutoSpeed";

    public const string s_keyAutoAcceleration = "AutoAcceleration";

    public const string s_keyAutoJerk = "AutoJerk";

    public const string s_keyMinPosition = "MinPosition";

    public const string s_keyMaxPosition = "MaxPosition";

    public const string s_keyMinSpeed = "MinSpeed";

    public const string s_keyMaxSpeed = "MaxSpeed";

    public const string s_keyMinAcceleration = "MinAcceleration";

    public const string s_keyMaxAcceleration = "MaxAcceleration";

    public const string s_keyMinJerk = "MinJerk";

    public const string s_keyMaxJerk = "MaxJerk";

    /// <summary>
    /// One entry is added for each curve created for that component. Here the lists are only filled
    /// and cleared.
    /// </summary>
    private List<CoordTransform> _positionTransform = new List<CoordTransform>();

    private List<CoordTransform> _speedTransform = new List<CoordTransform>();

    private List<CoordTransform> _accelerationTransform = new List<CoordTransform>();

    private List<CoordTransform> _jerkTransform = new List<CoordTransform>();

    private ObservableCollection<ProfilePointsCurveRepresentation> _curves = new ObservableCollection<ProfilePointsCurveRepresentation>();

    public IEnumerable<ICurve> Curves => _curves;

    /// <summary>
    /// An ID is 100 + profile index × 10 + a component bit (1, 2, 4 or 8). Index 2 gives 121, 122,
    /// 124 and 128, and index 0 gives 101, 102, 104 and 108. The bits stay below 10, so IDs from
    /// different indices do not overlap.
    /// </summary>
    public static uint PositionsCurveID(uint iProfile)
    {
        return 100 + iProfile * 10 + 1;
    }

    public static uint SpeedsCurveID(uint iProfile)
    {
        return 100 + iProfile * 10 + 2;
    }

    public static uint AccelerationsCurveID(uint iProfile)
    {
        return 100 + iProfile * 10 + 4;
    }

    public static uint JerksCurveID(uint iProfile)
    {
        return 100 + iProfile * 10 + 8;
    }

    /// <summary>
    /// num advances once per dictionary key, whatever components that profile has. This keeps each
    /// profile's IDs tied to its position even when some components are skipped.
    /// </summary>
    public MultiProfilePointsCurveSource(Dictionary<Curve, CurveViewPropertyNames> profiles, uint idOffset, IViewSettings viewSettings)
    {
        uint num = 0u;
        foreach (Curve profile in profiles.Keys)
        {
            if (profile != null)
            {
                // The test requires every bit of PositionValid to be set in the profile's
                // components.
                if ((profile.CurveComponents & CurveComponent.PositionValid) == CurveComponent.PositionValid)
                {
                    CoordTransform positionTransform = CoordTransform.Identity.Clone() as CoordTransform;
                    _positionTransform.Add(positionTransform);
                    // The offset is added to the representation's ID but not to the ID given to
                    // PlotScaleSetting. The visibility lambda captures the dictionary and looks up
                    // the setting name each time it is evaluated.
                    _curves.Add(new ProfilePointsCurveRepresentation(PositionsCurveID(num) + idOffset, positionTransform, profiles[profile].PositionNames.DisplayName, profile.PositionUnits, profiles[profile].PositionNames.CurveColorName, () => viewSettings.GetVisibility(profiles[profile].PositionNames.CurveVisibilityName), CurveComponent.PositionValid, CurveComponent.PositionControl, profile, PointViewModelFactory.CreatePointViewModel(new PositionRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrPosition, PositionsCurveID(num), "AutoPosition", "MinPosition", "MaxPosition"), null));
                }

                if ((profile.CurveComponents & CurveComponent.SpeedValid) == CurveComponent.SpeedValid)
                {
                    CoordTransform speedTransform = CoordTransform.Identity.Clone() as CoordTransform;
                    _speedTransform.Add(speedTransform);
                    // This block mirrors the position block, using the speed names, units,
                    // request, ID and scale keys.
                    _curves.Add(new ProfilePointsCurveRepresentation(SpeedsCurveID(num) + idOffset, speedTransform, profiles[profile].SpeedNames.DisplayName, profile.SpeedUnits, profiles[profile].SpeedNames.CurveColorName, () => viewSettings.GetVisibility(profiles[profile].SpeedNames.CurveVisibilityName), CurveComponent.SpeedValid, CurveComponent.SpeedControl, profile, PointViewModelFactory.CreatePointViewModel(new SpeedRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrSpeed, SpeedsCurveID(num), "AutoSpeed", "MinSpeed", "MaxSpeed"), null));
                }

                if ((profile.CurveComponents & CurveComponent.AccelerationValid) == CurveComponent.AccelerationValid)
                {
                    CoordTransform accelerationTransform = CoordTransform.Identity.Clone() as CoordTransform;
                    _accelerationTransform.Add(accelerationTransform);
                    // Same pattern for acceleration, with component bit 4.
                    _curves.Add(new ProfilePointsCurveRepresentation(AccelerationsCurveID(num) + idOffset, accelerationTransform, profiles[profile].AccelerationNames.DisplayName, profile.AccelerationUnits, profiles[profile].AccelerationNames.CurveColorName, () => viewSettings.GetVisibility(profiles[profile].AccelerationNames.CurveVisibilityName), CurveComponent.AccelerationValid, CurveComponent.AccelerationControl, profile, PointViewModelFactory.CreatePointViewModel(new AccelerationRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrAcceleration, AccelerationsCurveID(num), "AutoAcceleration", "MinAcceleration", "MaxAcceleration"), null));
                }

                if ((profile.CurveComponents & CurveComponent.JerkValid) == CurveComponent.JerkValid)
                {
                    CoordTransform jerkTransform = CoordTransform.Identity.Clone() as CoordTransform;
                    _jerkTransform.Add(jerkTransform);
                    // Same pattern for jerk, with component bit 8.
                    _curves.Add(new ProfilePointsCurveRepresentation(JerksCurveID(num) + idOffset, jerkTransform, profiles[profile].JerkNames.DisplayName, profile.JerkUnits, profiles[profile].JerkNames.CurveColorName, () => viewSettings.GetVisibility(profiles[profile].JerkNames.CurveVisibilityName), CurveComponent.JerkValid, CurveComponent.JerkControl, profile, PointViewModelFactory.CreatePointViewModel(new JerkRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrJerk, JerksCurveID(num), "AutoJerk", "MinJerk", "MaxJerk"), null));
                }
            }

            num++;
        }
    }

    /// <summary>
    /// Every representation is disposed before the collections are emptied. The source holds
    /// nothing afterwards.
    /// </summary>
    public void Dispose()
    {
        foreach (ProfilePointsCurveRepresentation curf in _curves)
        {
            curf.Dispose();
        }

        _curves.Clear();
        _positionTransform.Clear();
        _speedTransform.Clear();
        _accelerationTransform.Clear();
        _jerkTransform.Clear();
    }

    /// <summary>
    /// Each representation receives the first profile whose ID string equals its numeric Id as
    /// text, for example "121" for Id 121, or null if none matches. A null list leaves the
    /// representations untouched. The method returns this, so callers can reassign the source.
    /// </summary>
    public ICurveSource Update(IEnumerable<Curve> profiles)
    {
        if (_curves != null && profiles != null)
        {
            foreach (ProfilePointsCurveRepresentation curf in _curves)
            {
                curf.Update(profiles.FirstOrDefault((Curve p) => p.ID == curf.Id.ToString()));
            }
        }

        return this;
    }
}
