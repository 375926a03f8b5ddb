using System;
using System.Xml.Serialization;
using GeneralUtils.STDefLib;

namespace Geometry.VecMatrLib;

// A second copy of the interfaces that STGeWatchAPI.cs declares; that copy is the one built.
#if false
public interface ISTGeWatchClient;

/// Интерфейс отслеживаемого объекта
public interface ISTGeWatchable: ISTGeWatchClient {
  /// Передаёт отслеживаемому объекту его новый фабричный интерфейс
  bool AttachBy(ISTGeFactory obj);
  bool DetachBy(ISTGeFactory obj);

  /// Вызывает отрисовку отслеживаемого объекта
  void Fetch();

  /// Устанавливает флаг
  void SetFlag(string name, bool value);
  /// Возвращает флаг
  bool GetFlag(string name);
  /// Загружает все флаги из внешней среды (файл, секции реестра и т.п.)
  void LoadFlags(string flagSource);

  /// Возвращает базовый интерфейс оболочки
  ISTGeWatch? GetGeWatch();
}


/// Интерфейс клиентов оболочки. Клиент отвечает за рисование. Всё зависит от него
public interface ISTGeWatch: ISTGeWatchClient {
  // Отображение 2D-объектов
  bool OpenObject(string Identifier);
  bool OpenObject(string Identifier, bool ReWrite);
  void CloseObject();

  void StartCurve(double x, double y, string Name);
  void StopCurve(bool IsClosed);
  void CutTo(double x, double y);
  void ArcTo(double x, double y, double xc, double yc, double r);
  void Point(double x, double y, string Name);
  void Arrow(double x, double y, double tx, double ty, string Name);
  void Box(double xMin, double yMin, double xMax, double yMax, string Name);
  void SetProperty(string Name, double Value);
  void SetFormat(int Attribute, int Value);
  void Clear();
  void ClearImmediate();
  void Line(double x1, double y1, double x2, double y2, string Name);
  void Circle(double xc, double yc, double r, string Name);
  void Arc(double x1, double y1, double x2, double y2, double xc, double yc, double r, string Name);
  void LineColor(int Value);
  void LineWidth(int Value);

  // Отображение 3D-объектов
  void StartCurve3d(T3DPoint p);
  void StartCurve3d(T3DPoint p, string Name);
  void StartCurve3d(double x, double y, double z, string Name);
  void StopCurve3d(bool IsClosed);
  void CutTo3d(T3DPoint p);
  void CutTo3d(double x, double y, double z);
    
  /// <param name="endP">Конечная точка дуги</param>
  /// <param name="centerP">Центр кривизны</param>
  /// <param name="planeNormal">Нормаль плоскости</param>
  /// <param name="radius">Радиус кривизны дуги</param>
  void ArcTo3d(T3DPoint endP, T3DPoint centerP, T3DPoint planeNormal, double radius);
  void ArcTo3d(T3DPoint middleP, T3DPoint endP);
  void Point3d(T3DPoint p, string Name);
  void Point3d(double x, double y, double z, string Name);
  void Arrow3d(double x, double y, double z, double tx, double ty, double tz, string Name);
  void Arrow3d(T3DPoint p, T3DPoint tn, string Name);
  void CoordSys(T3DMatrix cs, string Name);
  void CoordSys(T3DMatrix cs, double length, string Name);
  void StartTriangles();
  void AddTriangleVertex(double x, double y, double z);
  void SetVertexNormal(double x, double y, double z);
  void CloseTriangles();
  void Cube(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax);
  void SetObjectLCS(T3DMatrix M);


  // Эмуляция интерфейса OpenGL 
  void glBegin(int pType);
  void glEnd();
  void glVertex(T3DPoint p);
  void glNormal(T3DPoint p);

  bool GetFlag(string name);

}
#endif


/// Заглушка оболочки: ничего не рисует, все запросы игнорирует
internal class GeWatchStub : ISTGeWatchClient, ISTGeWatch {
  private static GeWatchStub? fSingletone;

  /// <summary>Единственный экземпляр заглушки</summary>
  public static GeWatchStub Singletone => fSingletone ??= new GeWatchStub();

  public bool IsRunning() => false;
  public bool Run() => false;
  public bool Run(string GeWatchPath) => false;
  public void Watch(ISTGeWatchable obj) { }
  public void Watch(ISTGeWatchable obj, string name) { }

  public bool OpenObject(string Identifier) => false;
  public bool OpenObject(string Identifier, bool ReWrite) => false;
  public void CloseObject() { }

  public void StartCurve(double x, double y, string Name) { }
  public void StopCurve(bool IsClosed) { }
  public void CutTo(double x, double y) { }
  public void ArcTo(double x, double y, double xc, double yc, double r) { }
  public void Point(double x, double y, string Name) { }
  public void Arrow(double x, double y, double tx, double ty, string Name) { }
  public void Box(double xMin, double yMin, double xMax, double yMax, string Name) { }
  public void SetProperty(string Name, double Value) { }
  public void SetFormat(int Attribute, int Value) { }
  public void Clear() { }
  public void ClearImmediate() { }
  public void Line(double x1, double y1, double x2, double y2, string Name) { }
  public void Circle(double xc, double yc, double r, string Name) { }
  public void Arc(double x1, double y1, double x2, double y2, double xc, double yc, double r, string Name) { }
  public void LineColor(int Value) { }
  public void LineWidth(int Value) { }

  public void StartCurve3d(T3DPoint p) { }
  public void StartCurve3d(T3DPoint p, string Name) { }
  public void StartCurve3d(double x, double y, double z, string Name) { }
  public void StopCurve3d(bool IsClosed) { }
  public void CutTo3d(T3DPoint p) { }
  public void CutTo3d(double x, double y, double z) { }
  public void ArcTo3d(T3DPoint endP, T3DPoint centerP, T3DPoint planeNormal, double radius) { }
  public void ArcTo3d(T3DPoint middleP, T3DPoint endP) { }
  public void Point3d(T3DPoint p, string Name) { }
  public void Point3d(double x, double y, double z, string Name) { }
  public void Arrow3d(double x, double y, double z, double tx, double ty, double tz, string Name) { }
  public void Arrow3d(T3DPoint p, T3DPoint tn, string Name) { }
  public void CoordSys(T3DMatrix cs, string Name) { }
  public void CoordSys(T3DMatrix cs, double length, string Name) { }
  public void StartTriangles() { }
  public void AddTriangleVertex(double x, double y, double z) { }
  public void SetVertexNormal(double x, double y, double z) { }
  public void CloseTriangles() { }
  public void Cube(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax) { }
  public void SetObjectLCS(T3DMatrix M) { }

  public void glBegin(int pType) { }
  public void glEnd() { }
  public void glVertex(T3DPoint p) { }
  public void glNormal(T3DPoint p) { }

  public bool GetFlag(string name) => false;
}


public class EVecMatrLibError(string message) : Exception(message);

/// Двухмерная точка с покомпонентными операторами, сравнением и доступом к элементам по числовому индексу
public readonly struct T2DPoint(double X, double Y) {
  [XmlAttribute]
  public double X { get; init; } = X;

  [XmlAttribute]
  public double Y { get; init; } = Y;

  /// <summary> возвращает компоненту по номеру (1-based), для неправильного индекса - 0</summary>
  public double this[int index] => index switch {
                                     1 => X,
                                     2 => Y,
                                     _ => 0
                                   };

  public override string ToString() {
    return $"T2DPoint({X}; {Y})";
  }

  #region Перегрузки операторов

  public static T2DPoint operator -(T2DPoint p) => new(-p.X, -p.Y);
  public static T2DPoint operator -(T2DPoint p1, T2DPoint p2) => new(p1.X - p2.X, p1.Y - p2.Y);
  public static T2DPoint operator +(T2DPoint p1, T2DPoint p2) => new(p1.X + p2.X, p1.Y + p2.Y);
  public static T2DPoint operator *(double k, T2DPoint p2) => new(k * p2.X, k * p2.Y);
  public static T2DPoint operator *(T2DPoint p1, double k) => new(k * p1.X, k * p1.Y);
  public static T2DPoint operator /(T2DPoint p1, double k) => new(p1.X / k, p1.Y / k);
  public static bool operator ==(T2DPoint p1, T2DPoint p2) => p1.X == p2.X && p1.Y == p2.Y;
  public static bool operator !=(T2DPoint p1, T2DPoint p2) => !(p1 == p2);

  /// <summary>
  /// Возможность присвоить переменной типа T2DPoint кортеж из двух элементов.
  /// </summary>
  public static implicit operator T2DPoint((double X, double Y) p) => new(p.X, p.Y);

  public static implicit operator T2DPoint(STTypes.TST2DPoint p) =>
    new() {
            X = p.X,
            Y = p.Y
          };

  public static implicit operator STTypes.TST2DPoint(T2DPoint p) =>
    new() {
            X = p.X,
            Y = p.Y
          };

  #endregion

  #region Перегрузки для реализации свойств ==

  // As required when overriding ==
  public override bool Equals(object? obj) => obj is T2DPoint p && Equals(p);

  public bool Equals(T2DPoint p) => Equals(this, p);

  /// <summary>
  /// The default tolerance is 1e-12, the same value Norm uses as its zero-length threshold.
  /// </summary>
  public static bool Equals(T2DPoint p1, T2DPoint p2) => Equals(p1, p2, 0.000000000001D);

  /// <summary>
  /// Two points are equal only when every component differs by no more than tolerance and the
  /// squared distance is strictly below tolerance squared. == by contrast compares components
  /// exactly, with no tolerance.
  /// </summary>
  public static bool Equals(T2DPoint p1, T2DPoint p2, double tolerance) =>
    STDef.IsEqD(p1.X, p2.X, tolerance)
    && STDef.IsEqD(p1.Y, p2.Y, tolerance)
    && T2DPoint.DistanceSquared(p1, p2) < STDef.Sqr(tolerance);

  public override int GetHashCode() => (X, Y).GetHashCode();

  #endregion

  #region Макросы 2D векторов

  /// <summary>Вектор нулевой длины</summary>
  public static T2DPoint Zero => new(0.0, 0.0);

  /// <summary>Диагональный вектор с единичными компонентами (может являться готовой матрицей трансформации)</summary>
  public static T2DPoint Unit => new(1.0, 1.0);

  /// <summary>Ось X</summary>
  public static T2DPoint UnitX => new(1.0, 0.0);

  /// <summary>Ось Y</summary>
  public static T2DPoint UnitY => new(0.0, 1.0);

  /// <summary>Статическая функция вычисления скалярного произведения двух векторов</summary>
  /// <param name="v1">Первый вектор</param>
  /// <param name="v2">Второй вектор</param>
  /// <returns>Результат скалярного произведения</returns>
  public static double VmV(T2DPoint v1, T2DPoint v2) => v1.X * v2.X + v1.Y * v2.Y;

  /// <summary>Статическая функция векторного произведения двух векторов</summary>
  /// <param name="v1">Первый вектор</param>
  /// <param name="v2">Второй вектор</param>
  /// <returns>Результат векторного произведения</returns>
  public static double VxV(T2DPoint v1, T2DPoint v2) => v1.X * v2.Y - v1.Y * v2.X;

  /// <summary>Длина вектора или модуль радиус-вектора точки</summary>
  public double Length => Math.Sqrt(X * X + Y * Y);

  /// <summary>Квадрат длины вектора</summary>
  public double LengthSquared => X * X + Y * Y;

  /// <summary>Длина вектора или модуль радиус-вектора точки</summary>
  /// <param name="v">Вектор</param>
  public static double GetLength(T2DPoint v) => Math.Sqrt(v.X * v.X + v.Y * v.Y);

  /// <summary>Расстояние между двумя точками</summary>
  /// <param name="p1">Первая точка</param>
  /// <param name="p2">Вторая точка</param>
  public static double Distance(T2DPoint p1, T2DPoint p2) => (p2 - p1).Length;

  /// <summary>Квадрат расстояния между двумя точками</summary>
  /// <param name="p1">Первая точка</param>
  /// <param name="p2">Вторая точка</param>
  public static double DistanceSquared(T2DPoint p1, T2DPoint p2) => (p2 - p1).LengthSquared;

  /// <summary>Нормированный вектор</summary>
  /// <param name="v">Вектор</param>
  /// <returns>Единичный вектор</returns>
  public static T2DPoint Norm(T2DPoint v) {
    // A vector no longer than 1e-12 cannot be normalized. It yields Zero rather than dividing by a
    // near-zero length, so callers must check for Zero.
    double len = v.Length;
    return len > 1e-12 ? new T2DPoint(v.X / len, v.Y / len) : Zero;
  }

  /// <summary>Линейная интерполяция между двумя точками</summary>
  /// <param name="p1">первая точка или старт вектора</param>
  /// <param name="p2">вторая точка или финиш вектора</param>
  /// <param name="t">Параметр интерполяции</param>
  /// <returns>Промежуточная точка</returns>
  public static T2DPoint Lerp(T2DPoint p1, T2DPoint p2, double t) => (1.0 - t) * p1 + t * p2;

  /// <summary>
  /// The blend is normalized only afterwards. Opposite normals at t = 0.5 sum to a zero vector and
  /// the result is Zero.
  /// </summary>
  public static T2DPoint LerpNormal(T2DPoint n1, T2DPoint n2, double t) => Norm((1.0 - t) * n1 + t * n2);

  #endregion
}


/// Описатель точки 3D пространства (точки ,вектора, радиуса-вектора)
public readonly struct T3DPoint(double X, double Y, double Z) {
  #region Поля

  #region Инициализация возможных компонент точки

  public static T3DPoint Zero = new(0.0, 0.0, 0.0);             // Точка в начале координат
  public static T3DPoint Unit = new(1.0, 1.0, 1.0);             // Диагональный вектор с единичными компонентами
  public static T3DPoint UnitX = new(1.0, 0.0, 0.0);            // Ось Х (может являться матрицей трансформации)
  public static T3DPoint UnitY = new(0.0, 1.0, 0.0);            // Ось Y
  public static T3DPoint UnitZ = new(0.0, 0.0, 1.0);            // Ось Z

  #endregion

  /// <summary>Первый компонент</summary>
  [XmlAttribute("x")]
  public double X { get; init; } = X;

  /// <summary>Второй компонент</summary>
  [XmlAttribute("y")]
  public double Y { get; init; } = Y;

  /// <summary>Третий компонент</summary>
  [XmlAttribute("z")]
  public double Z { get; init; } = Z;

  #endregion

  /// <summary> возвращает компоненту по номеру (1-based), для неправильного индекса - 0</summary>
  public double this[int index] => index switch {
                                     1 => X,
                                     2 => Y,
                                     3 => Z,
                                     _ => 0
                                   };

  /// <summary>Комбинирующий конструктор</summary>
  /// <param name="i1">Индекс первой составляющей</param>
  /// <param name="i2">Индекс второй составляющей</param>
  /// <param name="i3">Индекс третьей составляющей</param>
  /// <param name="c1">Значение первой составляющей</param>
  /// <param name="c2">Значение второй составляющей</param>
  /// <param name="c3">Значение третьей составляющей</param>
  public T3DPoint(int i1, int i2, int i3, double c1, double c2, double c3) : this(0, 0, 0) {
    switch (i1) {
      case 1:
        X = c1;
        break;
      case 2:
        Y = c1;
        break;
      case 3:
        Z = c1;
        break;
    }

    switch (i2) {
      case 1:
        X = c2;
        break;
      case 2:
        Y = c2;
        break;
      case 3:
        Z = c2;
        break;
    }

    switch (i3) {
      case 1:
        X = c3;
        break;
      case 2:
        Y = c3;
        break;
      case 3:
        Z = c3;
        break;
      default: return;
    }
  }

  /// <summary>Отображать в строковом варианте</summary>
  /// <returns>текстовое представление точки или вектора</returns>
  public override string ToString() {
    return $"T3DPoint({X}; {Y}; {Z})";
  }

  #region Перегрузки операторов

  public static T3DPoint operator -(T3DPoint p) => new(-p.X, -p.Y, -p.Z);
  public static T3DPoint operator -(T3DPoint p1, T3DPoint p2) => new(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
  public static T3DPoint operator +(T3DPoint p1, T3DPoint p2) => new(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
  public static T3DPoint operator *(double k, T3DPoint p2) => new(k * p2.X, k * p2.Y, k * p2.Z);
  public static T3DPoint operator *(T3DPoint p1, double k) => new(k * p1.X, k * p1.Y, k * p1.Z);
  public static T3DPoint operator /(T3DPoint p1, double k) => new(p1.X / k, p1.Y / k, p1.Z / k);
  public static bool operator ==(T3DPoint p1, T3DPoint p2) => p1.X == p2.X && p1.Y == p2.Y && p1.Z == p2.Z;
  public static bool operator !=(T3DPoint p1, T3DPoint p2) => !(p1 == p2);

  /// <summary>
  /// Возможность присвоить переменной типа T3DPoint кортеж из трёх элементов.
  /// </summary>
  public static implicit operator T3DPoint((double X, double Y, double Z) p) => new(p.X, p.Y, p.Z);

  public static implicit operator T3DPoint(STTypes.TST3DPoint p) =>
    new() {
            X = p.X,
            Y = p.Y,
            Z = p.Z
          };

  public static implicit operator STTypes.TST3DPoint(T3DPoint p) =>
    new() {
            X = p.X,
            Y = p.Y,
            Z = p.Z
          };

  #endregion

  #region Перегрузки для реализации свойств ==

  // As required when overriding ==
  public override bool Equals(object? obj) => obj is T3DPoint p && Equals(p);

  public bool Equals(T3DPoint p) => Equals(this, p);

  public static bool Equals(T3DPoint p1, T3DPoint p2) => Equals(p1, p2, 1e-12);

  /// <summary>
  /// Two points are equal only when every component differs by no more than tolerance and the
  /// squared distance is strictly below tolerance squared. == by contrast compares components
  /// exactly, with no tolerance.
  /// </summary>
  public static bool Equals(T3DPoint p1, T3DPoint p2, double tolerance) =>
    STDef.IsEqD(p1.X, p2.X, tolerance)
    && STDef.IsEqD(p1.Y, p2.Y, tolerance)
    && STDef.IsEqD(p1.Z, p2.Z, tolerance)
    && T3DPoint.DistanceSquared(p1, p2) < STDef.Sqr(tolerance);

  public override int GetHashCode() => (X, Y, Z).GetHashCode();

  #endregion

  #region Макросы для посимвольных операций над трёхмерными векторами

  /// <summary>Оценить координаты точки с точностью до допуска</summary>
  /// <param name="p">Исходная точка</param>
  /// <param name="tolerance">Допуск округления точек для исключения ошибок численных расчётов</param>
  /// <returns></returns>
  public static T3DPoint Refine(T3DPoint p, double tolerance) =>
    new() {
            X = STDef.Refine(p.X, tolerance),
            Y = STDef.Refine(p.Y, tolerance),
            Z = STDef.Refine(p.Z, tolerance)
          };

  /// <summary>Статическая функция вычисления скалярного произведения двух векторов</summary>
  /// <param name="v1">Первый вектор</param>
  /// <param name="v2">Второй вектор</param>
  /// <returns>Результат скалярного произведения</returns>
  public static double VmV(T3DPoint v1, T3DPoint v2) => v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;

  /// <summary>Статическая функция векторного произведения двух векторов</summary>
  /// <param name="v1">Первый вектор, точка или старт вектора</param>
  /// <param name="v2">Второй вектор, вторая точка или финиш вектора</param>
  /// <returns>Результат векторного произведения</returns>
  public static T3DPoint VxV(T3DPoint v1, T3DPoint v2) =>
    new() {
            X = v1.Y * v2.Z - v1.Z * v2.Y,
            Y = v1.Z * v2.X - v1.X * v2.Z,
            Z = v1.X * v2.Y - v1.Y * v2.X
          };

  /// <summary>Длина вектора или модуль радиус-вектора точки</summary>
  public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

  /// <summary>Квадрат длины вектора</summary>
  public double LengthSquared => X * X + Y * Y + Z * Z;

  /// <summary>Длина вектора или модуль радиус-вектора точки</summary>
  /// <param name="v">Вектор</param>
  public static double GetLength(T3DPoint v) => Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);

  /// <summary>Расстояние между двумя точками</summary>
  /// <param name="p1">Первая точка</param>
  /// <param name="p2">Вторая точка</param>
  public static double Distance(T3DPoint p1, T3DPoint p2) => (p2 - p1).Length;

  /// <summary>Квадрат расстояния между двумя точками</summary>
  /// <param name="p1">Первая точка</param>
  /// <param name="p2">Вторая точка</param>
  public static double DistanceSquared(T3DPoint p1, T3DPoint p2) => (p2 - p1).LengthSquared;

  /// <summary>Нормированный вектор</summary>
  /// <param name="v">Вектор</param>
  /// <returns>Единичный вектор</returns>
  public static T3DPoint Norm(T3DPoint v) {
    // A vector no longer than 1e-12 cannot be normalized. It yields Zero rather than dividing by a
    // near-zero length, so callers must check for Zero.
    double len = v.Length;
    return len > 1e-12 ? new T3DPoint(v.X / len, v.Y / len, v.Z / len) : Zero;
  }

  /// <summary>Нормированный вектор</summary>
  /// <returns></returns>
  public T3DPoint Norm() => Norm(this);

  #region Попытка нормировать вектор

  /// <summary>Нормированный вектор</summary>
  /// <param name="v">Вектор</param>
  /// <returns>Единичный вектор</returns>
  public static bool TryNorm(ref T3DPoint v) => TryNorm(ref v, 1e-12);

  /// <summary>Нормировать вектор c учётом нуля</summary>
  /// <param name="v">Вектор</param>
  /// <param name="zero">Ноль</param>
  /// <returns>Единичный вектор</returns>
  public static bool TryNorm(ref T3DPoint v, double zero) {
    double len = v.Length;
    var result = len > zero;
    if (result)
      v = new T3DPoint(v.X / len, v.Y / len, v.Z / len);
    return result;
  }

  #endregion

  public static T3DPoint Lerp(T3DPoint p1, T3DPoint p2, double t) => (1.0 - t) * p1 + t * p2;

  /// <summary>
  /// The blend is normalized only afterwards. Opposite normals at t = 0.5 sum to a zero vector and
  /// the result is Zero. SLerpNormal avoids this case.
  /// </summary>
  public static T3DPoint LerpNormal(T3DPoint n1, T3DPoint n2, double t) => ((1.0 - t) * n1 + t * n2).Norm();

  /// <summary>
  /// Spherical interpolation between two normals. The result is unit length and turns from n1
  /// towards n2 by the fraction t of the angle between them. Example: n1 = UnitX, n2 = UnitY, t =
  /// 0.5 gives an angle of π/4.
  /// </summary>
  public static T3DPoint SLerpNormal(T3DPoint n1, T3DPoint n2, double t) {
    // Нормалей две. 
    var vp = T3DPoint.VxV(n1, n2);
    var len = vp.Length;
    var vm = T3DPoint.VmV(n1, n2);

    // Предварительные исследования и вычисления
    // Если нормали коллинеарные, то возможны два случая
    if (len < 1e-6) {
      // Один случай - нормали одинаковы
      if (vm > 0.0)
        // Это случай - линейной интерполяции
        return LerpNormal(n1, n2, t);
      // For opposite normals any axis perpendicular to n1 will do. The ort at index xi is never
      // the leading component of n1, so it is not parallel to n1.
      GetStdProjectionPlane(n1, out var ix, out _);
      // Нормали в разные стороны - это компланарная плоскость. Формируем единичный вектор (любой, в нашем случае по ведущей переменной) плоскости смещения (вращения)
      if (ix > 0) vp = T3DMatrix.Unit.GetOrt(ix);
    }

    // Оба варианта сводятся к одному случаю: выбранный в плоскости вектор будет центром сферической интерполяции
    TryNorm(ref vp);
    var vz = n1;
    TryNorm(ref vz);
    var vy = T3DPoint.VxV(vp, vz);
    TryNorm(ref vy);

    // The dot product is clamped to [-1, 1] because rounding can push it slightly outside. ArcCos
    // would then yield NaN for inputs that are really parallel or antiparallel.
    var m = T3DPoint.VmV(n1, n2);
    if (m > 1.0)
      m = 1.0;
    else if (m < -1.0)
      m = -1.0;
    var a = STDef.ArcCos(m);
    a *= t;

    // This is the rotated direction in a local frame where the first axis is n1 and the second is
    // vy. Rotating by angle a moves it within the plane of the two normals.
    var v = new T3DPoint(Math.Cos(a), Math.Sin(a), 0);
    var mt = new T3DMatrix(Zero, vz, vy, vp);
    v = mt.TransformVector(v);
    TryNorm(ref v);

    return v;
  }

  /// <summary>Выбор стандартной плоскости проекции по ведущей компоненте нормали</summary>
  /// <param name="n">Нормаль</param>
  /// <param name="xi">Индекс компоненты, проецируемой на ось X</param>
  /// <param name="yi">Индекс компоненты, проецируемой на ось Y</param>
  /// <returns>Индекс ведущей компоненты нормали</returns>
  public static int GetStdProjectionPlane(T3DPoint n, out int xi, out int yi) {
    int lead;
    double ax = STDef.Abs(n.X);
    double ay = STDef.Abs(n.Y);
    if (ax > ay)
      lead = STDef.Abs(n.Z) > ax ? 3 : 1;
    else
      lead = STDef.Abs(n.Z) > ay ? 3 : 2;

    // For a positive leading component, xi and yi follow the cyclic order 1→2→3. For a negative
    // one they are swapped, so the projection keeps the same orientation when seen along the
    // normal. Example: n = (0, 0, -1) gives lead 3, xi = 2 and yi = 1.
    if (n[lead] > 0.0) {
      switch (lead) {
        case 1:
          xi = 2;
          yi = 3;
          break;
        case 2:
          xi = 3;
          yi = 1;
          break;
        case 3:
          xi = 1;
          yi = 2;
          break;
        default:
          xi = 0;
          yi = 0;
          break;
      }
    } else {
      switch (lead) {
        case 1:
          xi = 3;
          yi = 2;
          break;
        case 2:
          xi = 1;
          yi = 3;
          break;
        case 3:
          xi = 2;
          yi = 1;
          break;
        default:
          xi = 0;
          yi = 0;
          break;
      }
    }

    return lead;
  }

  #endregion
}


/// Описатель точки 5D пространства (точка и нормаль в ней)
public readonly struct T5DPoint(T3DPoint P, T3DPoint N) {
  /// <summary> Точка в трёхмерном пространстве </summary>
  public T3DPoint P { get; init; } = P;

  /// <summary> Нормаль в точке в трёхмерном пространстве </summary>
  public T3DPoint N { get; init; } = N;

  /// <summary>
  /// Sets the point from the first three arguments and the normal from the last three.
  /// </summary>
  public T5DPoint(double X, double Y, double Z, double NX, double NY, double NZ) :
    this(new T3DPoint(X, Y, Z), new T3DPoint(NX, NY, NZ)) {
  }

  public static implicit operator STTypes.TST5DPoint(T5DPoint value) =>
    new() {
            P = new STTypes.TST3DPoint { X = value.P.X, Y = value.P.Y, Z = value.P.Z },
            n = new STTypes.TST3DPoint { X = value.N.X, Y = value.N.Y, Z = value.N.Z }
          };

  public static implicit operator T5DPoint(STTypes.TST5DPoint value) =>
    new() {
            P = new T3DPoint { X = value.P.X, Y = value.P.Y, Z = value.P.Z },
            N = new T3DPoint { X = value.n.X, Y = value.n.Y, Z = value.n.Z }
          };

  public bool Equals(T5DPoint p) => T5DPoint.Equals(this, p);

  public static bool Equals(T5DPoint p1, T5DPoint p2) => T5DPoint.Equals(p1, p2, 1e-12);

  /// <summary>
  /// The same tolerance applies to both the position and the normal. The normals are compared as
  /// raw vectors, so normals of different lengths count as unequal.
  /// </summary>
  public static bool Equals(T5DPoint p1, T5DPoint p2, double tolerance) =>
    T3DPoint.Equals(p1.P, p2.P, tolerance) && T3DPoint.Equals(p1.N, p2.N, tolerance);
}
