namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
/// Resolve qual tema do editor de sintaxe corresponde à preferência de aparência selecionada.
/// </summary>
public static class SyntaxThemeMap
{
    /// <summary>
    /// Converte o tema de ajustes (0 auto, 1 claro, 2 escuro, 3+ nativos) no índice de TextMate.
    /// </summary>
    public static int Resolve(bool isDark, int syntaxTheme)
    {
        // Settings 0 to 2 map to fixed TextMate indices that differ for dark and light. Settings
        // from 3 up shift down by 3 either way, e.g. 5 gives 2.
        if (isDark)
        {
            if (syntaxTheme == 0) return 2;
            if (syntaxTheme == 1) return 10;
            if (syntaxTheme == 2) return 14;
            return syntaxTheme - 3;
        }

        if (syntaxTheme == 0) return 6;
        if (syntaxTheme == 1) return 11;
        if (syntaxTheme == 2) return 13;
        return syntaxTheme - 3;
    }
}
