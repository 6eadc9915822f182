namespace Brivirel.ViewModels.Tools.Crystallography
{
    /// <summary>Элемент списка загрузки кристаллической структуры.</summary>
    public sealed record CrystalEntry(
        CrystalSourceKind Kind,
        int Id,
        string Title,
        string Formula,
        string Detail)
    {
        /// <summary>Текст для отображения в списке.</summary>
        public string Display => string.IsNullOrWhiteSpace(Formula)
            ? Title + " (" + Detail + ")"
            : Title + ", " + Formula + " (" + Detail + ")";
    }

    /// <summary>Данные, загруженные из внешнего источника структуры.</summary>
    public sealed record LoadedCrystal(
        string CellText,
        double? DeclaredDensity,
        string SourceLabel,
        string Notice);
}
