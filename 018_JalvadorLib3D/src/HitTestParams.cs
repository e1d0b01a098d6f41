/*
 * Defines the inputs of a screen-space hit test and the pixel map it reads. A concrete subclass
 * supplies InitMap, which sets _map to a Map built from a small rectangle of the render buffers
 * around HitWndPos; until then every query returns a not-found result. Map<T> keeps the raw pixels
 * of that rectangle, clipped to the buffer, and its subclasses convert each raw value to a depth
 * or a color. Colors resolve to render targets through the device. Both the depth test and the
 * object lookup try the hit pixel first and then its eight neighbours, so a one-pixel miss still
 * counts.
 */
using SharpDX;
using System.Windows;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D
{
  public abstract class HitTestParams
  {
    /// <summary>
    /// Marks a pixel with no object. GetColor returns it outside the hit rectangle, and
    /// Map.GetObject turns it into null. The RawVector4 below has the same alpha, 64/255.
    /// </summary>
    public readonly static Color InvalidColor = new Color(0, 0, 0, 64);
    public readonly static SharpDX.Mathematics.Interop.RawVector4 InvalidRawVector4 = new SharpDX.Mathematics.Interop.RawVector4(0f, 0f, 0f, 0.2509804f);

    public const float InvalidDepth = float.MaxValue;    // идентификатор недействительной глубины

    public const float depthTestEpsilon = 5.9604645E-08f; // min value for 24bit depth to avoid Z-Fights

    RenderDevice _device;
    protected Map _map;

    #region publics
    public readonly HitMode Mode;
    public readonly Vector2 HitWndPos;
    public readonly int HitWndAreaRadius;
    public readonly Viewport ViewPort;
    public readonly float PixelToWorldScale;
    public TraverseContentDelegate Filter;
    #endregion

    public abstract void InitMap();

    /// <summary>
    /// Viewport is a struct read from the device here, so later viewport changes on the device are
    /// not seen by this instance.
    /// </summary>
    public HitTestParams(HitMode mode, RenderDevice device,  Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
    {
      Mode = mode;
      _device = device;
      ViewPort = device.Viewport;
      HitWndPos = ptWnd;
      HitWndAreaRadius = wndAreaRadius;
      PixelToWorldScale = pixelToWorldScale;
      Filter = filter;
    }

    /// <summary>
    /// Returns false when no map has been built yet.
    /// </summary>
    public bool DepthTest(float X, float Y, float Z)
    {
      if (_map != null)
      {
        return _map.DepthTest(X, Y, Z);
      }
      return false;
    }

    /// <summary>
    /// True only when a real depth was read. Outside the map, or with no map, depth is InvalidDepth
    /// and the result is false.
    /// </summary>
    public bool GetDepth(int x, int y, out float depth)
    {
      if (_map != null)
        depth = _map.GetDepth(x, y);
      else
        depth = InvalidDepth;
      return (depth != InvalidDepth);
    }

    public IRenderTarget GetObject()
    {
      if (_map != null)
      {
        return _map.GetObject();
      }
      return null;
    }

    /// <summary>
    /// Inclusive at both ends: a=0.5 and b=0.5+depthTestEpsilon still match, but one more 24-bit
    /// step apart does not.
    /// </summary>
    public static bool WithinDepthEpsilon(float a, float b )
    {
      float d = a - b;
      return ( -depthTestEpsilon <= d && d <= depthTestEpsilon );
    }

    #region debug
    public void DbgMapToTexture(RenderImage ri)
    {
      if (_map != null)
      {
        _map.DbgMapToTexture(ri);
      }
    }

    public void DbgMapToPixels(RenderPixels pixels)
    {
      if (_map != null)
      {
        _map.DbgMapToPixels(pixels);
      }
    }
    #endregion

    /// <summary>
    /// Pixel access for the hit rectangle Rect, with coordinates given in window pixels; subclasses
    /// decide how depth and color are read.
    /// </summary>
    protected abstract class Map
    {
      protected HitTestParams _params;
      protected Rectangle Rect;  // allowed region of hit test

      public abstract float GetDepth(int x, int y);
      public abstract Color GetColor(int x, int y);

      #region debug
      public abstract void DbgMapToTexture(RenderImage ri);
      public abstract void DbgMapToPixels(RenderPixels pixels);
      #endregion

      public Map(HitTestParams @params)
      {
        _params = @params;
      }

      /// <summary>
      /// Truncates X and Y to a pixel, then checks that pixel and its eight neighbours in a fixed
      /// order. It returns true at the first one whose depth lies within depthTestEpsilon of Z.
      /// Neighbours outside Rect report InvalidDepth.
      /// </summary>
      public bool DepthTest(float X, float Y, float Z)
      {
        int x = (int)X;
        int y = (int)Y;
        if (WithinDepthEpsilon(GetDepth(x, y), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x - 1, y), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x + 1, y), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x, y - 1), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x, y + 1), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x - 1, y - 1), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x + 1, y - 1), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x - 1, y + 1), Z))
        {
          return true;
        }
        if (WithinDepthEpsilon(GetDepth(x + 1, y + 1), Z))
        {
          return true;
        }
        return false;
      }

      /// <summary>
      /// Uses the same center-then-neighbours order as DepthTest, around HitWndPos; the ?? chain
      /// stops at the first pixel whose color resolves to a render target.
      /// </summary>
      public IRenderTarget GetObject()
      {
        int x = (int)_params.HitWndPos.X;
        int y = (int)_params.HitWndPos.Y;
        IRenderTarget obj = GetObject(x, y);
        return obj ?? GetObject(x - 1, y) ?? GetObject(x + 1, y) ?? GetObject(x, y - 1) ?? GetObject(x, y + 1) ?? GetObject(x - 1, y - 1) ?? GetObject(x + 1, y - 1) ?? GetObject(x - 1, y + 1) ?? GetObject(x + 1, y + 1);
      }

      /// <summary>
      /// InvalidColor is filtered out here, so the device is asked only about colors that can
      /// belong to an object.
      /// </summary>
      IRenderTarget GetObject(int x, int y)
      {
        Color color = GetColor(x, y);
        return (color != InvalidColor ? _params._device.GetRenderTargetFromColor(color) : null);
      }
    }

    /// <summary>
    /// T is the raw pixel type of the read-back buffer; _map holds Rect.Width by Rect.Height
    /// values, row by row.
    /// </summary>
    protected abstract class Map<T> : Map where T: struct
    {
    
      public T[] _map;  // raw map data of the hit rectangle

      protected abstract float RawToDepth(T raw);
      protected abstract Color RawToColor(T raw);
      
      public Map(HitTestParams @params) : base(@params)
      {
      }

      /// <summary>
      /// Centres a square of side 2*radius+1 on HitWndPos, then clips it to a width-by-height
      /// buffer. Example: radius 2 at (1,5) gives X=-1 and Width=5, and clipping the left edge
      /// yields X=0, Width=4. If clipping leaves no area, _map is not allocated and keeps its prior
      /// value.
      /// </summary>
      public void InitRect(int width, int height)
      {
        int t = _params.HitWndAreaRadius;
        // compute actual hit rect, not crossing buffer bounds
        Rect.X = (int)_params.HitWndPos.X - t;
        Rect.Y = (int)_params.HitWndPos.Y - t;
        Rect.Width = 2 * t + 1;
        Rect.Height = 2 * t + 1;

        //  move left border
        if (Rect.X < 0)
        {
          Rect.Width += Rect.X;
          Rect.X = 0;
        }
        //  top
        if (Rect.Y < 0)
        {
          Rect.Height += Rect.Y;
          Rect.Y = 0;
        }
        //  move right border 
        if (Rect.Right > width)
        {
          Rect.Width -= Rect.Right - width;
        }
        //  bottom
        if (Rect.Bottom > height)
        {
          Rect.Height -= Rect.Bottom - height;
        }

        if ((Rect.Width <= 0) || (Rect.Height <= 0))
        {
          return;
        }

        _map = new T[Rect.Width * Rect.Height];
      }

      /// <summary>
      /// Copies H rows of W elements from a mapped buffer whose rows are pitch bytes apart; the X*4
      /// offset assumes four-byte elements. Example: pitch 400, X=10, Y=20 starts row 0 at byte
      /// 8040. W must equal Rect.Width for GetDepth and GetColor to index rows correctly.
      /// </summary>
      public void CopyMapData(DataStream stream, int X, int Y, int W, int H, int pitch)
      {
        for (int i = 0; i < H; i++)
        {
          stream.Seek((i + Y) * pitch + X * 4, System.IO.SeekOrigin.Begin);
          stream.ReadRange(_map, i * W, W);
        }
      }

      /// <summary>
      /// Shifts window coordinates into the rectangle and returns InvalidDepth outside it, which
      /// lets Map's neighbour probes run at the rectangle's edges without index errors.
      /// </summary>
      public override float GetDepth(int x, int y)
      {
        x -= Rect.X;
        y -= Rect.Y;
        if ((x < 0) || (y < 0) || (x >= Rect.Width) || (y >= Rect.Height))
          return InvalidDepth;
        else
          return RawToDepth(_map[x + Rect.Width * y]);
      }

      public override Color GetColor(int x, int y)
      {
        x -= Rect.X;
        y -= Rect.Y;
        if ((x < 0) || (y < 0) || (x >= Rect.Width) || (y >= Rect.Height))
          return InvalidColor;
        else
          return RawToColor(_map[x + Rect.Width * y]);
      }

      #region debug
      // create RenderImageMap from _map
      public override void DbgMapToTexture(RenderImage ri)
      {
        // Creates or resizes the debug texture to the rectangle size and converts each raw pixel
        // to BGRA. It then paints the hit pixel and the four corners with marker colors, uploads
        // the result and places the image at the rectangle's window position.
        IRenderTexture texture = ri.Texture;
        if (texture == null)
        {
          ri.Texture = texture = ri.Device.GetOrCreateTexture("HitTest debug texture");
        }
        if (texture.Width != Rect.Width || texture.Height != Rect.Height)
        {
          texture.Dispose();
          texture.CreateDynamic(Rect.Width, Rect.Height, false);
        }

        int len = Rect.Width * Rect.Height;
        uint[] map = new uint[len];
        for (int i = 0; i < len; i++)
        {
          map[i] = (uint)RawToColor(_map[i]).ToBgra();
        }
        var ptWnd = new SharpDX.Point((int)_params.HitWndPos.X, (int)_params.HitWndPos.Y);

        // draw hit point
        for (int Y = 0; Y < Rect.Height; Y++)
        {
          for (int X = 0; X < Rect.Width; X++)
          {
            uint t = map[Y * Rect.Width + X];
            if (X == ptWnd.X - Rect.X && Y == ptWnd.Y - Rect.Y)
            {
              t = 0xFFFF00FF;
            }
            map[Y * Rect.Width + X] = t;
          }
        }

        DumpArrayMap(map, Rect.Width, Rect.Height);

        map[0] = 0xFF00FFFF;
        map[Rect.Width - 1] = 0xFF000F0F;
        map[Rect.Height * Rect.Width - 1] = 0xFF0F0F00;
        map[Rect.Height * Rect.Width - Rect.Width] = 0xFF0F000F;

        // write in GPU
        texture.SetData(map, 0, Rect.Width, Rect.Width, Rect.Height, 0);
        ri.Position = new Vector2(Rect.X, Rect.Y);
      }

      #region for debug
      public static void DumpArrayMap(uint[] map, int w, int h)
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
        for (int y = 0; y < h; y++)
        {
          for (int x = 0; x < w; x++)
          {
            uint p = map[y * w + x];
            sb.Append(p.ToString("X8")); sb.Append(',');
          }
          sb.Clear();
        }
      }
      #endregion

      /// <summary>
      /// Decodes a depth packed in the low 24 bits of a 32-bit color as a fraction of 2^24. Three
      /// whole values are special: all zero gives 0, 0x7F000000 gives 1, and 0x40000000 gives
      /// InvalidDepth. Example: 0x00800000 gives 0.5. With swapRB the low and high bytes of the 24
      /// bits trade places first, so 0x00000080 also gives 0.5.
      /// </summary>
      protected static float ColorToDepth(uint color, bool swapRB) // точность 24 бита : 1/(2^24-1)=5.9604645E-08
      {
        if (color == 0x00000000)
          return 0.0f;

        if (color == 0x7F000000)
          return 1.0f;

        if (color == 0x40000000)
          return InvalidDepth;

        if (swapRB)
        {
          uint t1 = (color & 0x00FF0000) >> 16;
          uint t2 = (color & 0x0000FF00);
          return (float)((color & 0x000000FF) << 16 | t2 | t1) / 0x01000000;
        }
        else
        {
          return (float)(color & 0x00FFFFFF) / 0x01000000;
        }
      }
      #endregion

      #region debug
      /// <summary>
      /// Emits one pixel per map entry, carrying its color and its window position Rect.X+X,
      /// Rect.Y+Y.
      /// </summary>
      public override void DbgMapToPixels(RenderPixels pixels)
      {
        int i = 0;
        pixels.Resize(Rect.Width * Rect.Height);
        for (int Y = 0; Y < Rect.Height; Y++)
        {
          for (int X = 0; X < Rect.Width; X++)
          {
            var c = (ColorBGRA)RawToColor(_map[Y * Rect.Width + X]);
            pixels.SetColor(i, c);
            pixels.SetPos(i, Rect.X + X, Rect.Y + Y);
            i++;
          }
        }
      }
      #endregion
    }
  }
}
