/*
 * Shows a single motion profile as four curve representations: position, speed, acceleration and
 * jerk. Each has its own transform cloned from Identity, a localized name, fixed color and
 * visibility setting keys, and a scale setting. Unlike the multi-profile source, all four are
 * added whatever the profile's component flags are. The IDs are the fixed constants plus an
 * offset. Update rebinds all four representations to another profile without recreating them, and
 * Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Views.MotionProfile;

public class ProfilePointsCurveSource : ICurveSource, IDisposable
{
    /// <summary>
    /// These expose each component's transform to other code in this assembly.
    /// </summary>
    internal ICoordTransform PositionTransform => _positionTransform;

    internal ICoordTransform SpeedTransform => _speedTransform;

    internal ICoordTransform AccelerationTransform => _accelerationTransform;

    internal ICoordTransform JerkTransform => _jerkTransform;

    /// <summary>
    /// The IDs are 100 plus a component bit (1, 2, 4 or 8). They equal the multi-profile IDs for
    /// index 0.
    /// </summary>
    public const uint PositionsCurveID = 101u;

    public const uint SpeedsCurveID = 102u;

    public const uint AccelerationsCurveID = 104u;

    public const uint JerksCurveID = 108u;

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
    /// Each component starts from its own clone of Identity and is passed to its representation in
    /// the constructor.
    /// </summary>
    private CoordTransform _positionTransform = CoordTransform.Identity.Clone() as CoordTransform;

    private CoordTransform _speedTransform = CoordTransform.Identity.Clone() as CoordTransform;

    private CoordTransform _accelerationTransform = CoordTransform.Identity.Clone() as CoordTransform;

    private CoordTransform _jerkTransform = CoordTransform.Identity.Clone() as CoordTransform;

    private ObservableCollection<ProfilePointsCurveRepresentation> _curves = new ObservableCollection<ProfilePointsCurveRepresentation>();

    public IEnumerable<ICurve> Curves => _curves;

    /// <summary>
    /// The profile's units are read immediately, so a null profile throws here. The offset is added
    /// to the representation IDs only, while PlotScaleSetting receives the bare constant. Each
    /// visibility lambda queries its fixed setting name every time it is evaluated.
    /// </summary>
    public ProfilePointsCurveSource(Curve profile, uint idOffset, IViewSettings viewSettings)
    {
        _curves.Add(new ProfilePointsCurveRepresentation(101 + idOffset, _positionTransform, Localizable.StrPosition, profile.PositionUnits, "PositionCurveColor", () => viewSettings.GetVisibility("IsPositionVisible"), CurveComponent.PositionValid, CurveComponent.PositionControl, profile, PointViewModelFactory.CreatePointViewModel(new PositionRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrPosition, 101u, "AutoPosition", "MinPosition", "MaxPosition"), null));
        _curves.Add(new ProfilePointsCurveRepresentation(102 + idOffset, _speedTransform, Localizable.StrSpeed, profile.SpeedUnits, "SpeedCurveColor", () => viewSettings.GetVisibility("IsSpeedVisible"), CurveComponent.SpeedValid, CurveComponent.SpeedControl, profile, PointViewModelFactory.CreatePointViewModel(new SpeedRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrSpeed, 102u, "AutoSpeed", "MinSpeed", "MaxSpeed"), null));
        _curves.Add(new ProfilePointsCurveRepresentation(104 + idOffset, _accelerationTransform, Localizable.StrAcceleration, profile.AccelerationUnits, "AccelerationCurveColor", () => viewSettings.GetVisibility("IsAccelerationVisible"), CurveComponent.AccelerationValid, CurveComponent.AccelerationControl, profile, PointViewModelFactory.CreatePointViewModel(new AccelerationRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrAcceleration, 104u, "AutoAcceleration", "MinAcceleration", "MaxAcceleration"), null));
        _curves.Add(new ProfilePointsCurveRepresentation(108 + idOffset, _jerkTransform, Localizable.StrJerk, profile.JerkUnits, "JerkCurveColor", () => viewSettings.GetVisibility("IsJerkVisible"), CurveComponent.JerkValid, CurveComponent.JerkControl, profile, PointViewModelFactory.CreatePointViewModel(new JerkRequest<PointViewModel>()), new PlotScaleSetting(Localizable.StrJerk, 108u, "AutoJerk", "MinJerk", "MaxJerk"), null));
    }

    /// <summary>
    /// The representations are disposed and the collection is emptied. The transform fields are
    /// kept.
    /// </summary>
    public void Dispose()
    {
        foreach (ProfilePointsCurveRepresentation curf in _curves)
        {
            curf.Dispose();
        }

        _curves.Clear();
    }

    /// <summary>
    /// The same profile, possibly null, is passed to all four representations. The method returns
    /// this, matching the shape of the multi-profile Update.
    /// </summary>
    public ICurveSource Update(Curve profile)
    {
        foreach (ProfilePointsCurveRepresentation curf in _curves)
        {
            curf.Update(profile);
        }

        return this;
    }
}
