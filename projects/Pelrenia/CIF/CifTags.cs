/*
 * Holds CIF data names as string constants, grouped by category: unit cell, measurement
 * conditions, space group, chemistry, publication and citation, diffraction, refinement, atom
 * sites and anisotropic displacement. Several quantities appear under more than one name, such as
 * a current tag beside an older symmetry-prefixed one, so a reader can try each spelling in turn.
 * Every value is lowercase, so an ordinal comparison against these constants matches only tag
 * names that were lowercased first.
 */
namespace Pelrenia.CIF
{
    public static class CifTags
    {
        /// <summary>
        /// The three edges and three angles fully fix the unit cell, so the volume tag below
        /// repeats information derivable from them and can serve as a cross-check.
        /// </summary>
        public const string CellLengthA = "_cell_length_a";
        public const string CellLengthB = "_cell_length_b";
        public const string CellLengthC = "_cell_length_c";
        public const string CellAngleAlpha = "_cell_angle_alpha";
        public const string CellAngleBeta = "_cell_angle_beta";
        public const string CellAngleGamma = "_cell_angle_gamma";
        public const string CellVolume = "_cell_volume";
        public const string CellFormulaUnitsZ = "_cell_formula_units_z";
        /// <summary>
        /// Temperature and pressure each have two tags, one under cell measurement and one under
        /// diffrn ambient, because a file may carry either spelling.
        /// </summary>
        public const string CellMeasurementTemperature = "_cell_measurement_temperature";
        public const string DiffrnAmbientTemperature = "_diffrn_ambient_temperature";
        public const string CellMeasurementPressure = "_cell_measurement_pressure";
        public const string DiffrnAmbientPressure = "_diffrn_ambient_pressure";
        public const string ExptlCrystalThermalHistory = "_exptl_crystal_thermal_history";
        public const string ExptlCrystalPressureHistory = "_exptl_crystal_pressure_history";
        /// <summary>
        /// Space group symbols come in four spellings: the current space_group names and the older
        /// symmetry_ names, each with an _alt variant, followed by the Hall forms in both styles.
        /// </summary>
        public const string SpaceGroupNameHM = "_space_group_name_h-m";
        public const string SpaceGroupNameHMAlt = "_space_group_name_h-m_alt";
        public const string SymmetrySpaceGroupNameHM = "_symmetry_space_group_name_h-m";
        public const string SymmetrySpaceGroupNameHMAlt = "_symmetry_space_group_name_h-m_alt";
        public const string SpaceGroupNameHall = "_space_group_name_hall";
        public const string SymmetrySpaceGroupNameHall = "_symmetry_space_group_name_hall";
        /// <summary>
        /// Four tags carry the space group number: two int_tables forms and two it_number forms,
        /// each with and without the symmetry prefix.
        /// </summary>
        public const string IntTablesNumber = "_int_tables_number";
        public const string SymmetryIntTablesNumber = "_symmetry_int_tables_number";
        public const string SpaceGroupITNumber = "_space_group_it_number";
        public const string SymmetrySpaceGroupITNumber = "_symmetry_space_group_it_number";
        public const string ChemicalFormulaSum = "_chemical_formula_sum";
        public const string ChemicalFormulaStructural = "_chemical_formula_structural";
        public const string ChemicalFormulaAnalytical = "_chemical_formula_analytical";
        public const string ChemicalNameSystematic = "_chemical_name_systematic";
        public const string ChemicalNameMineral = "_chemical_name_mineral";
        public const string ChemicalNameCommon = "_chemical_name_common";
        public const string DatabaseCodeAmcsd = "_database_code_amcsd";
        /// <summary>
        /// Bibliographic data has two parallel sets, publ/journal tags and citation tags; the
        /// citation set here has no last-page or DOI entry.
        /// </summary>
        public const string PublSectionTitle = "_publ_section_title";
        public const string PublAuthorName = "_publ_author_name";
        public const string JournalNameFull = "_journal_name_full";
        public const string JournalPageFirst = "_journal_page_first";
        public const string JournalPageLast = "_journal_page_last";
        public const string JournalVolume = "_journal_volume";
        public const string JournalYear = "_journal_year";
        public const string JournalPaperDoi = "_journal_paper_doi";
        public const string CitationTitle = "_citation_title";
        public const string CitationJournalFull = "_citation_journal_full";
        public const string CitationJournalVolume = "_citation_journal_volume";
        public const string CitationYear = "_citation_year";
        public const string CitationPageFirst = "_citation_page_first";
        public const string DiffrnRadiationType = "_diffrn_radiation_type";
        public const string DiffrnRadiationWavelength = "_diffrn_radiation_wavelength";
        /// <summary>
        /// Goodness of fit is listed under four suffixes (all, obs, gt, ref), so each must be
        /// checked to find whichever a file supplies.
        /// </summary>
        public const string RefineLsGoodnessOfFitAll = "_refine_ls_goodness_of_fit_all";
        public const string RefineLsGoodnessOfFitObs = "_refine_ls_goodness_of_fit_obs";
        public const string RefineLsGoodnessOfFitGt = "_refine_ls_goodness_of_fit_gt";
        public const string RefineLsGoodnessOfFitRef = "_refine_ls_goodness_of_fit_ref";
        public const string AtomSiteLabel = "_atom_site_label";
        public const string AtomSiteTypeSymbol = "_atom_site_type_symbol";
        public const string AtomSiteSymmetryMultiplicity = "_atom_site_symmetry_multiplicity";
        public const string AtomSiteWyckoffSymbol = "_atom_site_wyckoff_symbol";
        public const string AtomSiteFractX = "_atom_site_fract_x";
        public const string AtomSiteFractY = "_atom_site_fract_y";
        public const string AtomSiteFractZ = "_atom_site_fract_z";
        /// <summary>
        /// Isotropic displacement has three B spellings and three U spellings; B and U measure the
        /// same quantity on scales related by B = 8π²U, so U = 0.01 corresponds to B ≈ 0.79.
        /// </summary>
        public const string AtomSiteBIsoOrEquiv = "_atom_site_b_iso_or_equiv";
        public const string AtomSiteBIso = "_atom_site_b_iso";
        public const string AtomSiteB = "_atom_site_b";
        public const string AtomSiteUIsoOrEquiv = "_atom_site_u_iso_or_equiv";
        public const string AtomSiteUIso = "_atom_site_u_iso";
        public const string AtomSiteU = "_atom_site_u";
        public const string AtomSiteOccupancy = "_atom_site_occupancy";
        public const string AtomSiteAnisoLabel = "_atom_site_aniso_label";
        /// <summary>
        /// Six U components, and the six B components below, cover the independent entries of a
        /// symmetric 3×3 tensor, with rows keyed to atoms by the aniso label tag.
        /// </summary>
        public const string AtomSiteAnisoU11 = "_atom_site_aniso_u_11";
        public const string AtomSiteAnisoU22 = "_atom_site_aniso_u_22";
        public const string AtomSiteAnisoU33 = "_atom_site_aniso_u_33";
        public const string AtomSiteAnisoU12 = "_atom_site_aniso_u_12";
        public const string AtomSiteAnisoU13 = "_atom_site_aniso_u_13";
        public const string AtomSiteAnisoU23 = "_atom_site_aniso_u_23";
        public const string AtomSiteAnisoB11 = "_atom_site_aniso_b_11";
        public const string AtomSiteAnisoB22 = "_atom_site_aniso_b_22";
        public const string AtomSiteAnisoB33 = "_atom_site_aniso_b_33";
        public const string AtomSiteAnisoB12 = "_atom_site_aniso_b_12";
        public const string AtomSiteAnisoB13 = "_atom_site_aniso_b_13";
        public const string AtomSiteAnisoB23 = "_atom_site_aniso_b_23";
        /// <summary>
        /// These two differ only by the trailing underscore; DatabaseCodeAmcsd starts with the
        /// prefix form, as would any other _database_code_ tag, and every such tag also starts with
        /// the shorter one.
        /// </summary>
        public const string DatabaseCodeSuffix = "_database_code";
        public const string DatabaseCodePrefix = "_database_code_";
    }
}
