namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Параметры, управляющие всей схемой дифрактометра.
/// Часть полей редактируется из интерфейса в реальном времени; остальные используются
/// при создании схемы и потому редактируются до её создания.
/// Поля, долженствующие переживать перезапуск приложения, хранятся в отдельном объекте
/// <see cref="DiffractometerOptionsState"/>; здесь — только то, что относится к текущей сессии.
/// </summary>
public class DiffractometerOptions(bool largeScaleView, double angleFactor,
        CollimatorMode collimatorMode, double sollerFullSpread, double primarySollerFullSpread,
        double slitDiameter)
{
    /// <summary>Перемещение по всему пути в схеме.</summary>
    public bool LargeScaleView { get; set; } = largeScaleView;

    /// <summary>Множитель пересчёта радиусов в угловую меру.</summary>
    public double AngleFactor { get; set; } = angleFactor;

    /// <summary>
    /// Условный режим коллиматоров: единый контур фокусировки для обеих ветвей
    /// или два независимых.
    /// </summary>
    public CollimatorMode CollimatorMode { get; set; } = collimatorMode;

    /// <summary>
    /// Полный угол Соллера на выходе рентгеновской трубки, градусы. Положительная величина.
    /// </summary>
    public double SollerFullSpread { get; set; } = sollerFullSpread;

    /// <summary>
    /// Полный угол Соллера горизонтального коллиматора, градусы. Положительная величина.
    /// </summary>
    public double PrimarySollerFullSpread { get; set; } = primarySollerFullSpread;

    /// <summary>
    /// Диаметр щели, миллиметры. Положительная величина.
    /// </summary>
    public double SlitDiameter { get; set; } = slitDiameter;
}
