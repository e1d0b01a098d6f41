using System;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Xml.Serialization;
using Jalvador.RemoteDeviceLib;
using Jalvador.SharedLibrary.XSD;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.Themes;

using Jalvador.CustomControlsLib;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
    {
    ////////////////////////////////////////////////////////////////////////////////
    // CONTROLLER
    ////////////////////////////////////////////////////////////////////////////////

    public partial class Controller : NotifyPropertyChangedBase, IController, IGroupManager
        {

        /// <summary>
        /// Reads the feature list from the controller and sets IsEnabled on every known feature to
        /// whether its number is in that list. A failed read throws ApplicationException with the
        /// context's error text before SecurityCode or any feature is changed.
        /// </summary>
        void ValidateFeatureCodes(SimpleCommunicationsContext oc)
            {
            // This routine will check each feature code for the controller, and
            // validate that the feature codes match the builtin list of codes.
            // Each matching feature is marked as enabled.

            FEATURE_ENABLE.Info_t featureCodesInfo = new FEATURE_ENABLE.Info_t();
            bool success = FEATURE_ENABLE.ExecuteGetInfo(this.CommandQueue, out featureCodesInfo, oc);

            if (!success)
                {
                throw new ApplicationException(oc.Error.ErrorString);
                }

            // SecurityCode comes from the same reply and is stored before the list is checked, so
            // it is set even when the reply has no feature codes.
            this.SecurityCode = featureCodesInfo.securityCode;
            //iterate and bind the codes from feature feature enables in firmware


            CancelableOperation.Progress.LogMessage(StringTable.MsgCheckingEnabledFeatures);
            // A null list and an empty list both take the else branch, which disables every
            // feature.
            if ((featureCodesInfo.featureCodes != null) && (featureCodesInfo.featureCodes.Length > 0))
                {
                int architectureFeatureMatchCount = 0;
                foreach (Feature enabledFeature in _features)
                    {
                    // This is an assignment, not a comparison: every feature is rewritten, so one
                    // enabled earlier is switched off when its number is absent. Codes {3, 7} with
                    // features 3, 5 and 7 enable 3 and 7, disable 5, and give a count of 2.
                    if (enabledFeature.IsEnabled = featureCodesInfo.featureCodes.Contains(enabledFeature.Number))
                        {
                        architectureFeatureMatchCount++;
                        }
                    }

                if (architectureFeatureMatchCount != featureCodesInfo.featureCodes.Length)
                    {
                    for (int i = 0; i < featureCodesInfo.featureCodes.Length; i++)
                        {
                        int code = featureCodesInfo.featureCodes[i];
                        _features.Any(f => f.Number == code);
                        }
                    }
                }
            else//when controller returns no feature code (c100 controller) fall to disabled
                {
                foreach (Feature disFeature in _features)//disable all architecture features
                    {
                    disFeature.IsEnabled = false;
                    }
                }
            }
        } // class Controller
    } // namespace Jalvador.MotionPerfect
