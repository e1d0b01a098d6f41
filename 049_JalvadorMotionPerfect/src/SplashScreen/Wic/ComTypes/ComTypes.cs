/*
 * Declares P/Invoke entry points into WindowsCodecs.dll, calling its exported proxy functions with
 * raw COM interface pointers passed as IntPtr. A caller first gets a factory pointer from
 * WICCodec.CreateImagingFactory, then hands that pointer to the WICImagingFactory methods to
 * create decoders, format converters or flip rotators. Converters and flip rotators are then set
 * up through WICFormatConverter or WICBitmapFlipRotator, each taking the object's own pointer
 * first. Results come back as HRESULT integers rather than exceptions, so callers must check each
 * one.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace Jalvador.MotionPerfect.SplashScreen.Wic.ComTypes
{
    internal static class WICImagingFactory
    {
        /// <summary>
        /// Decoder reads the image from a COM IStream; the new decoder pointer comes back in
        /// ppIDecode.
        /// </summary>
        [DllImport("WindowsCodecs.dll", PreserveSig = true, EntryPoint = "IWICImagingFactory_CreateDecoderFromStream_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static Int32 CreateDecoderFromStream(
            [In] IntPtr pICodecFactory,
            [In, MarshalAs(UnmanagedType.Interface)] IStream pIStream,
            [In] ref Guid guidVendor,
            [In] WICDecodeOptions metadataFlags,
            [Out] out IntPtr ppIDecode);

        /// <summary>
        /// The file name is marshalled as a UTF-16 string, and dwDesiredAccess is passed straight
        /// through as the access mask.
        /// </summary>
        [DllImport("WindowsCodecs.dll", PreserveSig = true, CharSet = CharSet.Unicode, EntryPoint = "IWICImagingFactory_CreateDecoderFromFilename_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static Int32 CreateDecoderFromFilename(
            [In] IntPtr pICodecFactory,
            [In, MarshalAs(UnmanagedType.LPWStr)] String file,
            [In] ref Guid guidVendor,
            [In] UInt32 dwDesiredAccess,
            [In] WICDecodeOptions metadataFlags,
            [Out] out IntPtr ppIDecode);

        /// <summary>
        /// The returned converter does nothing until WICFormatConverter.Initialize gives it a
        /// source and target format.
        /// </summary>
        [DllImport("WindowsCodecs.dll", PreserveSig = true, EntryPoint = "IWICImagingFactory_CreateFormatConverter_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static Int32 CreateFormatConverter(
            [In] IntPtr pICodecFactory,
            [Out] out IntPtr ppFormatConverter);

        /// <summary>
        /// Like the converter, the flip rotator needs WICBitmapFlipRotator.Initialize before use.
        /// </summary>
        [DllImport("WindowsCodecs.dll", PreserveSig = true, EntryPoint = "IWICImagingFactory_CreateBitmapFlipRotator_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static Int32 CreateBitmapFlipRotator(
            [In] IntPtr pICodecFactory,
            [Out] out IntPtr ppBitmapFlipRotator);
    }

    /// <summary>
    /// Selects whether metadata is cached on demand or when the decoder loads.
    /// </summary>
    internal enum WICDecodeOptions
    {
        WICDecodeMetadataCacheOnDemand = 0x0,
        WICDecodeMetadataCacheOnLoad = 0x1
    }

    internal static class WICCodec
    {
        /// <summary>
        /// Version value passed as SDKVersion to CreateImagingFactory.
        /// </summary>
        internal const int WINCODEC_SDK_VERSION = 0x0236;

        /// <summary>
        /// The pointer returned here is the pICodecFactory argument for every WICImagingFactory
        /// call.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "WICCreateImagingFactory_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        public extern static Int32 CreateImagingFactory([In] UInt32 SDKVersion, [Out] out IntPtr ppICodecFactory);
    }

    internal static class WICFormatConverter
    {
        /// <summary>
        /// THIS_PTR is the converter, pISource the source bitmap; the target pixel format GUID is
        /// passed by reference.
        /// </summary>
        [DllImport("WindowsCodecs.dll", PreserveSig = true, EntryPoint = "IWICFormatConverter_Initialize_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static Int32 Initialize(
            [In] IntPtr THIS_PTR,
            [In] IntPtr pISource,
            [In] ref Guid dstPixelFormatGuid,
            [In] DitherType dither,
            [In] IntPtr pIPalette,
            [In] Double alphaThresholdPercent,
            [In] WICPaletteType paletteTranslate);
    }

    /// <summary>
    /// Only the no-dither value is declared.
    /// </summary>
    internal enum DitherType
    {
        DitherTypeNone = 0
    }

    internal enum WICPaletteType
    {
        WICPaletteTypeCustom = 0
    }

    /// <summary>
    /// Only vertical flip is declared, for WICBitmapFlipRotator.Initialize.
    /// </summary>
    internal enum WICBitmapTransformOptions
    {
        WICBitmapTransformFlipVertical = 0x00000010
    }

    internal static class WICBitmapFlipRotator
    {
        /// <summary>
        /// THIS_PTR is the flip rotator from CreateBitmapFlipRotator; pISource is the bitmap to
        /// transform.
        /// </summary>
        [DllImport("WindowsCodecs.dll", PreserveSig = true, EntryPoint = "IWICBitmapFlipRotator_Initialize_Proxy")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static Int32 Initialize(
            [In] IntPtr THIS_PTR,
            [In] IntPtr pISource,
            [In] WICBitmapTransformOptions options);
    }
}
