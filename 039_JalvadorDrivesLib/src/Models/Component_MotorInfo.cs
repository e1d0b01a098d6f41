/*
 * Extends a drive info component so that, after the base update reads its fields, the motor model
 * field is decoded into a picture, part number, motor type and a list of properties. The decoder
 * loads its data from the motors folder under the parameter repository's data folder. Results are
 * applied on the UI context because bound properties and an observable collection change. If the
 * update or the decode fails, default values are shown instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using P = Jalvador.DrivesLib.Properties.Localizable;


// ReSharper disable CheckNamespace
namespace Jalvador.DrivesLib.Models
// ReSharper restore CheckNamespace
{
    public class Component_MotorInfo : Component_Info
    {
        private Uri _motorImage;
        private string _partNumber;
        private string _motorType;
        /// <summary>
        /// Changed only inside the UI-context action and exposed read-only through MotorProperties.
        /// </summary>
        private readonly ObservableCollection<string> _motorProperties = new ObservableCollection<string>();
        /// <summary>
        /// Each instance builds its own decoder over the motor data folder.
        /// </summary>
        private Motor.MotorInfoDecoder _motorInfoDecoder = new Motor.MotorInfoDecoder(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Motors"));

        public Component_MotorInfo(Module module, AsyncActionHelper asyncHelper, params IInfoField[] info)
            : base(module, P.StrMotorData, asyncHelper, info)
        { 
        }

        protected override bool UpdateCore(ICommunicationsContext oc)
        {
            // The base update runs first so the model field holds the value just read.
            var ok = base.UpdateCore(oc);
            // Runs on the UI context with a timeout of 500, since the collection and notifying
            // properties are bound to views.
            CancelableOperation.ExecuteInUIContext((ui) =>
            {
                // These defaults remain when the update failed, the field is absent, decoding
                // returns nothing useful, or it throws.
                Uri image = Motor.MotorInfo.DefaultImageUri;
                string partNumber = P.StrPartNumberNotAvailableUnknownMotor;
                string motorType = string.Empty;
                if (ok)
                {
                    // Cleared only after a successful update, so a failed update keeps the old
                    // property list while picture and part number revert to defaults.
                    _motorProperties.Clear();
                    try
                    {
                        var field = GetField(RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR, false);
                        if (field != null)
                        {
                            var motorInfo = _motorInfoDecoder.DecodePartNumber(field.Value);
                            if (motorInfo != null)
                            {
                                foreach (var item in motorInfo.Properties.Keys)
                                {
                                    _motorProperties.Add(motorInfo.Properties[item]);
                                }
                                image = motorInfo.Image;
                                partNumber = motorInfo.PartNumber;
                                motorType = motorInfo.MotorType;
                            }
                            else if (!string.IsNullOrEmpty(field.Value))
                            {
                                partNumber = field.Value;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Decode problems are logged as warnings, and the defaults chosen above
                        // are kept.
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                    }
                }
                MotorImage = image;
                PartNumber = partNumber;
                MotorType = motorType;
            }, 500);
            // Returns the base result; decode failures do not change it.
            return ok;
        }

        public IEnumerable<string> MotorProperties
        {
            get { return _motorProperties; }
        }

        public Uri MotorImage
        {
            get { return _motorImage; }
            private set
            {
                if (_motorImage != value)
                {
                    _motorImage = value;
                    NotifyPropertyChanged("MotorImage");
                }
            }
        }

        public string PartNumber
        {
            get { return _partNumber; }
            private set
            {
                if (_partNumber != value)
                {
                    _partNumber = value;
                    NotifyPropertyChanged("PartNumber");
                }

            }
        }

        public string MotorType
        {
            get { return _motorType; }
            private set
            {
                if (_motorType != value)
                {
                    _motorType = value;
                    NotifyPropertyChanged("MotorType");
                }
            }
        }
    }
}
