using System.Text.Json.Serialization;

using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Полное состояние вкладки с дефектами в JSON-сериализуемом виде.
/// Свойства со значением null при записи пропускаются.
/// </summary>
[JsonSerializable(typeof(CrystalDefectsState))]
[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
internal sealed partial class CrystalDefectsStateJsonContext: JsonSerializerContext { }

internal sealed class CrystalDefectsState
{
    /// <summary>
    /// Версия формата сериализованного состояния.
    /// </summary>
    public int? Version { get; init; }

    /// <summary>
    /// Список описанных дефектов.
    /// </summary>
    public List<CrystalDefectsEntryState>? Defects { get; init; }

    /// <summary>
    /// Индекс выбранного перед сохранением дефекта в списке.
    /// </summary>
    public int? SelectedDefectIndex { get; init; }

    /// <summary>
    /// Вид текущего дефекта.
    /// </summary>
    public DefectKind? Kind { get; init; }

    /// <summary>
    /// Механизм анимации дефекта.
    /// </summary>
    public DefectAnimationKind? Mechanism { get; init; }

    /// <summary>
    /// Число кадров анимации.
    /// </summary>
    public int? AnimationFrames { get; init; }

    /// <summary>
    /// Вариант аннигиляции.
    /// </summary>
    public AnnihilationCase? AnnihilationCase { get; init; }

    /// <summary>
    /// Металл для дефекта упаковки.
    /// </summary>
    public string? FaultMetal { get; init; }

    /// <summary>
    /// Энергия дефекта упаковки.
    /// </summary>
    public double? StackingFaultEnergy { get; init; }

    /// <summary>
    /// Модуль сдвига.
    /// </summary>
    public double? ShearModulus { get; init; }

    /// <summary>
    /// Стадия расщепления дислокации.
    /// </summary>
    public DissociationStage? DissociationStage { get; init; }

    /// <summary>
    /// Число слоёв двойника.
    /// </summary>
    public int? TwinLayers { get; init; }

    /// <summary>
    /// Число скачков миграции.
    /// </summary>
    public int? MigrationJumps { get; init; }

    /// <summary>
    /// Начальное значение генератора для миграции.
    /// </summary>
    public int? MigrationSeed { get; init; }

    /// <summary>
    /// Угол границы.
    /// </summary>
    public double? BoundaryAngle { get; init; }

    /// <summary>
    /// Число дислокаций на границе.
    /// </summary>
    public int? BoundaryDislocations { get; init; }

    /// <summary>
    /// Начальное значение генератора для границы.
    /// </summary>
    public int? BoundarySeed { get; init; }

    /// <summary>
    /// Режим сравнения.
    /// </summary>
    public bool? Comparison { get; init; }

    /// <summary>
    /// Текстовое описание ячейки.
    /// </summary>
    public string? CellText { get; init; }

    /// <summary>
    /// Ключ выбранной заготовки.
    /// </summary>
    public string? PresetKey { get; init; }

    /// <summary>
    /// Признак того, что пользователь отредактировал дефект.
    /// </summary>
    public bool? IsEdited { get; init; }

    /// <summary>
    /// Число ячеек блока.
    /// </summary>
    public int? BlockCells { get; init; }

    /// <summary>
    /// Размер сверхъячейки.
    /// </summary>
    public CrystalDefectsCellsState? Cells { get; init; }

    /// <summary>
    /// Коэффициент Пуассона.
    /// </summary>
    public double? Poisson { get; init; }

    /// <summary>
    /// Отношение радиусов.
    /// </summary>
    public double? RadiusRatio { get; init; }

    /// <summary>
    /// Замещающий элемент.
    /// </summary>
    public string? SubstitutionalElement { get; init; }

    /// <summary>
    /// Элемент внедрения.
    /// </summary>
    public string? InterstitialElement { get; init; }

    /// <summary>
    /// Тип пустоты.
    /// </summary>
    public string? VoidKind { get; init; }

    /// <summary>
    /// Релаксация вокруг вакансии.
    /// </summary>
    public bool? RelaxVacancy { get; init; }

    /// <summary>
    /// Положение узла в дробных координатах.
    /// </summary>
    public double[]? SitePosition { get; init; }

    /// <summary>
    /// Положение пустоты в дробных координатах.
    /// </summary>
    public double[]? VoidSitePosition { get; init; }

    /// <summary>
    /// Положение ядра дислокации.
    /// </summary>
    public double[]? CorePosition { get; init; }

    /// <summary>
    /// Привязка ядра к узлу.
    /// </summary>
    public bool? SnapCore { get; init; }

    /// <summary>
    /// Коэффициент радиуса ядра.
    /// </summary>
    public double? CoreRadiusFactor { get; init; }

    /// <summary>
    /// Полуразмер контура Бюргерса.
    /// </summary>
    public int? CircuitHalfSize { get; init; }

    /// <summary>
    /// Коэффициент преувеличения смещений.
    /// </summary>
    public double? Exaggeration { get; init; }

    /// <summary>
    /// Подсветка дефекта.
    /// </summary>
    public bool? Highlight { get; init; }

    /// <summary>
    /// Показывать только атомы рядом с дефектом.
    /// </summary>
    public bool? ShowOnlyNear { get; init; }

    /// <summary>
    /// Расстояние, в пределах которого атомы считаются близкими.
    /// </summary>
    public double? NearDistance { get; init; }

    /// <summary>
    /// Отображать только одну плоскость.
    /// </summary>
    public bool? ShowOnePlane { get; init; }

    /// <summary>
    /// Смещение отображаемой плоскости.
    /// </summary>
    public int? PlaneOffset { get; init; }

    /// <summary>
    /// Режим раскраски.
    /// </summary>
    public DefectColorMode? ColorMode { get; init; }

    /// <summary>
    /// Показывать контур.
    /// </summary>
    public bool? ShowCircuit { get; init; }

    /// <summary>
    /// Показывать стрелки искажений.
    /// </summary>
    public bool? ShowDistortionArrows { get; init; }

    /// <summary>
    /// Отображаемая часть смещения.
    /// </summary>
    public DefectDisplacementPart? DisplacementPart { get; init; }

    /// <summary>
    /// Вид стрелок связей.
    /// </summary>
    public DefectBondArrows? BondArrows { get; init; }

    /// <summary>
    /// Отображаемая компонента деформации.
    /// </summary>
    public DefectStrainComponent? StrainComponent { get; init; }

    /// <summary>
    /// Показывать идеальный кристалл рядом.
    /// </summary>
    public bool? ShowPerfectSideBySide { get; init; }

    /// <summary>
    /// Показывать метки.
    /// </summary>
    public bool? ShowLabels { get; init; }

    /// <summary>
    /// Масштаб шаров атомов.
    /// </summary>
    public double? BallScale { get; init; }

    /// <summary>
    /// Перспективная проекция.
    /// </summary>
    public bool? IsPerspective { get; init; }
}

/// <summary>
/// One saved defect in the Defects list. It repeats only the per-defect fields of the main state,
/// and those fields follow the same rules: each is nullable and is left out when null, Kind is
/// written by name, and the position arrays have no checked length. The main state's fields of the
/// same names hold the current defect, while these hold each listed defect. Restoring must
/// therefore treat each entry on its own and supply defaults for any field that is missing, instead
/// of copying values across from the main state.
/// </summary>
internal sealed class CrystalDefectsEntryState
{
    /// <summary>
    /// Вид дефекта.
    /// </summary>
    public DefectKind? Kind { get; init; }

    /// <summary>
    /// Отношение радиусов.
    /// </summary>
    public double? RadiusRatio { get; init; }

    /// <summary>
    /// Замещающий элемент.
    /// </summary>
    public string? SubstitutionalElement { get; init; }

    /// <summary>
    /// Элемент внедрения.
    /// </summary>
    public string? InterstitialElement { get; init; }

    /// <summary>
    /// Тип пустоты.
    /// </summary>
    public string? VoidKind { get; init; }

    /// <summary>
    /// Коэффициент радиуса ядра.
    /// </summary>
    public double? CoreRadiusFactor { get; init; }

    /// <summary>
    /// Положение узла в дробных координатах.
    /// </summary>
    public double[]? SitePosition { get; init; }

    /// <summary>
    /// Положение пустоты в дробных координатах.
    /// </summary>
    public double[]? VoidSitePosition { get; init; }

    /// <summary>
    /// Положение ядра дислокации.
    /// </summary>
    public double[]? CorePosition { get; init; }
}

/// <summary>
/// Размер сверхъячейки в JSON-сериализуемом виде.
/// </summary>
public sealed class CrystalDefectsCellsState
{
    /// <summary>
    /// Число ячеек вдоль оси a.
    /// </summary>
    public int A { get; init; }

    /// <summary>
    /// Число ячеек вдоль оси b.
    /// </summary>
    public int B { get; init; }

    /// <summary>
    /// Число ячеек вдоль оси c.
    /// </summary>
    public int C { get; init; }
}
