namespace Geometry.VecMatrLib;

    /// <summary>
    /// Attribute codes for ISTGeWatch.SetFormat and colour values to pass with them. Colours are
    /// packed with red in the low byte and blue in the high byte, so clRed is 0x0000FF, not
    /// 0xFF0000.
    /// </summary>
    public class GWConsts {
      /// <summary>Цвет линии</summary>
      public const int gfLineColor  = 2;
      /// <summary>Цвет заливки</summary>
      public const int gfFillColor  = 3;
      /// <summary>Цвет вывода точек</summary>
      public const int gfPointColor = 4;
      /// <summary>Ширина линии</summary>
      public const int gfLineWidth  = 5;
      /// <summary>Диаметр точки</summary>
      public const int gfPointSize  = 6;
      /// <summary>Форма (тип) точки</summary>
      public const int gfPointShape = 7;

      /// <summary>Красный цвет</summary>
      public const int clRed   = 0x0000FF;
      /// <summary>Зелёный</summary>
      public const int clGreen = 0x00FF00;
      /// <summary>Синий</summary>
      public const int clBlue  = 0xFF0000;
    }

    /// <summary>
    /// SetFormat attribute codes under the names that STGeWatch.CoordSys uses: gsfColor is the
    /// line colour. gsfArea is not in GWConsts and this source gives no code for it: the value
    /// 1, the one free code below gfLineColor, is assumed.
    /// </summary>
    public enum GwShowFormat { gsfArea = 1, gsfColor = GWConsts.gfLineColor }

    /// <summary>Values of gsfArea: how the following objects are drawn.</summary>
    public enum GwShowArea { Arrow }
