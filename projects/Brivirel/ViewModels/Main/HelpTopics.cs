using System.Diagnostics.CodeAnalysis;

namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// Which section of the manual each page of Brivirel is about, so that the help page can open on the
    /// right section rather than on chapter 1.
    /// 	Names are the manual's own section titles; if the manual is revised, they have to be revised too.
    /// </summary>
    public static class HelpTopics
    {
        /// <summary>The section of the manual for the given page, or the manual's introduction for any other page.</summary>
        public static string SectionFor(MainPage page) => page switch
        {
            MainPage.Model         => "Speaking Pelrenia: a quick reference",
            MainPage.Fit           => "Fit chart",
            MainPage.Results       => "Reading the results",
            MainPage.Data          => "Experimental Data File",
            _ => "Brivirel - A Dedicated User Interface",
        };
    }
}
