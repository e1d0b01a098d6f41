/*
 * Supplies the main window's branding: a background brush, a logo brush and the logo image. Each
 * is built on first access and then cached in static fields. Initialize fixes the skin-specific
 * logo path once. ImageSourceLogo uses that file only if it and its .sign file exist and pass
 * FileVerify.Verify against the embedded public key; otherwise it uses the packaged default logo.
 * MainWindowInfo is read the same way from Images\MainWindow.info, falling back to defaults, and
 * both brushes are built from it, with BrushLogo also pulling in ImageSourceLogo.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Jalvador.SharedCode;
using Jalvador.SharedLibrary;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// id might be empty => use default
    /// </summary>
    public class BrandingHelper
    {
        #region Constants

        /// <summary>
        /// Resource name passed to every FileVerify.Verify call here, so both the skin logo and
        /// MainWindow.info are checked against the same key.
        /// </summary>
        private const string _resourcePublicKey = "Jalvador.MotionPerfect.SignVerify.public.bin";
        
        private const string _logoImageUri = "pack://application:,,,/MotionPerfect;component/Images/Logo.png";
        private const string _logoImageName = @"Images\{0}Logo.png"; //must not used inside pack:// because different assemblies
        #endregion


        #region Privates

        /// <summary>
        /// Created once and reused for each deserialization in InitMainWindowInfo.
        /// </summary>
        private static readonly XmlSerializer _mainWindowInfoSerializer = new XmlSerializer(typeof(MainWindowInfo));

        /// <summary>path to the MainWindow.info file</summary>
        private static readonly string _mainWindowInfoPath = Path.Combine(AppFolders.s_MainAssemblyFolder, @"Images\MainWindow.info");

        /// <summary>path to the MainWindow.info file signature</summary>
        private static readonly string _mainWindowInfoSignPath = _mainWindowInfoPath + ".sign";
        #endregion

        #region Static  

        /// <summary>full path to the skinned branding</summary>
        private static string _logoImagePath;

        /// <summary>full path to the skinned branding signature</summary>
        private static string _logoImageSignPath;


        private const string _mainWindowInfoName = @"Images\MainWindow.info";


        // only main thread is allowed to call get BitmapImage
        private static Brush _brushBackground;
        private static Brush _brushLogo;
        private static BitmapImage _imageSourceLogo;
        private static MainWindowInfo? _mainWindowInfo;

        /// <summary>
        /// Only the first call sets the paths; later calls are ignored, even with a different skin
        /// ID. A null ID is treated as empty, so with no skin the path ends in Images\Logo.png,
        /// while skin ID "Blue" gives Images\BlueLogo.png under the main assembly folder.
        /// </summary>
        public static void Initialize(string skinID)
        {
            string tmp = skinID ?? string.Empty;

            if (!IsInitialized)
            {
                _logoImagePath = Path.Combine(AppFolders.s_MainAssemblyFolder, string.Format(_logoImageName, tmp)); 
                _logoImageSignPath = _logoImagePath + ".sign";
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Initialization is marked solely by the logo path being set, and Initialize always sets
        /// it to a non-null string.
        /// </summary>
        private static bool IsInitialized { get { return _logoImagePath != null; } }


        #region BrushBackground
        public static Brush BrushBackground
        {
            get
            {
                if (_brushBackground == null)
                {
                    // Ensures _mainWindowInfo has a value, so the .Value reads below cannot throw.
                    InitMainWindowInfo();


                    if (_mainWindowInfo.Value.background != null)
                    {
                        _brushBackground = _mainWindowInfo.Value.background.CreateWPFBrush();
                    }
                    else
                    {
                        // Used when the info, whether defaults or file, has no background: a
                        // gradient set to the built-in defaults.
                        MPLinearGradientBrush tmp = new MPLinearGradientBrush();
                        tmp.SetMPDefaults();
                        _brushBackground = tmp.CreateWPFBrush();
                        
                    }
                }

                return _brushBackground;
            }
        }
        #endregion      

        #region BrushLogo
        public static Brush BrushLogo
        {
            get
            {
                if (_brushLogo == null)
                {
                    InitMainWindowInfo();
                    MainWindowInfo tmp = _mainWindowInfo.Value;
                    // Reading ImageSourceLogo here also builds and caches the logo, so the first
                    // BrushLogo access can include the logo's signature check.
                    _brushLogo = tmp.logoInfo.CreateImageBrush(ImageSourceLogo);
                }

                return _brushLogo;
            }
        }


        #endregion

        #region ImageSourceLogo
        public static ImageSource ImageSourceLogo
        {
            get
            {
                if (_imageSourceLogo == null)
                {
                    Uri imageUri = null;
                    // All three checks must pass. File.Exists returns false for a null path, so
                    // before Initialize the packaged logo is used.
                    if (File.Exists(_logoImagePath) && File.Exists(_logoImageSignPath) && FileVerify.Verify(_logoImagePath, _logoImageSignPath, _resourcePublicKey, FileVerify.VerifySignNative))
                    {
                        imageUri = new Uri(_logoImagePath);
                    }
                    else
                    {
                        imageUri = new Uri(_logoImageUri);
                    }

                    _imageSourceLogo = new BitmapImage(imageUri);
                    // Freezing makes the cached image read-only so it can be read from any thread.
                    _imageSourceLogo.Freeze();
                }

                return _imageSourceLogo;
            }
        }



        #endregion
        #endregion

        #region Methods


        private static void InitMainWindowInfo()
        {
            if (!_mainWindowInfo.HasValue)
            {
                // Defaults are stored before any file access. A missing file, failed signature,
                // wrong root type or exception therefore leaves them in place, and because
                // HasValue is true afterwards the file is tried only once.
                MainWindowInfo tmp = new MainWindowInfo();
                tmp.SetDefaults();
                _mainWindowInfo = tmp;

                try
                {
                    if (File.Exists(_mainWindowInfoPath) && File.Exists(_mainWindowInfoSignPath) && FileVerify.Verify(_mainWindowInfoPath, _mainWindowInfoSignPath, _resourcePublicKey, FileVerify.VerifySignNative))
                    {
                        using (FileStream file = new FileStream(_mainWindowInfoPath, FileMode.Open, FileAccess.Read))
                        {
                            object obj = _mainWindowInfoSerializer.Deserialize(file);
                            // A deserialized object of any other type keeps the defaults.
                            if (obj is MainWindowInfo)
                            {
                                _mainWindowInfo = (MainWindowInfo)obj;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
