/*
 * Holds the built-in crystal presets in static lists and returns the text of a preset's cell from
 * a resource embedded in this assembly. The base list feeds the others. The void, ADP and packing
 * presets are copies of existing entries made with `with` expressions, which change the key, name,
 * description and view. The listing properties join the lists in fixed orders. Static fields
 * initialise from top to bottom, so a list that copies or joins another must be declared below it;
 * otherwise it reads null and the type fails to initialise. ReadCell is the only method that
 * touches resources: it maps a preset's ResourceName to a manifest resource and returns all of its
 * text.
 */
using System.Reflection;

namespace Brivirel.Business.Crystals.Presets;

/// <summary>Built-in crystal structure presets, the lists they are shown in, and their cells read from embedded resources.</summary>
public sealed class CrystalPresetCatalog : ICrystalPresetCatalog
{
    /// <summary>
    /// ReadCell puts this in front of a preset's ResourceName to form the manifest resource name.
    /// It must match the names under which the .sin files are embedded, or every ReadCell call
    /// throws.
    /// </summary>
    public const string ResourcePrefix = "Brivirel.Business.Crystals.Presets.";

    /// <summary>
    /// Passed in the slot where the other entries give a temperature such as "298 K", for presets
    /// whose source states none. Every such preset shares this one string.
    /// </summary>
    private const string NotStated = "not stated";

    // Metals
    private static readonly IReadOnlyList<CrystalPreset> presets =
    [
        new("AlphaPolonium", "alpha-Polonium", "Metals", "Po", "Simple cubic (A_h)",
            "alpha-Po is the only element with a simple cubic structure at ambient pressure: one atom per cell and six nearest neighbours.",
            "COD 1509138", "Beamer, W. H. & Maxwell, C. R. (1949). J. Chem. Phys. 17, 1293.", "283 K", "AlphaPolonium.sin"),
        new("AlphaIron", "alpha-Iron (ferrite)", "Metals", "Fe", "Body-centred cubic (A2)",
            "alpha-Fe is body-centred cubic: eight nearest neighbours along the cube diagonals and six more along the cube edges.",
            "COD 9008536", "Wyckoff, R. W. G. (1963). Crystal Structures 1, 7.", "298 K", "AlphaIron.sin")
            { DeclaredDensity = 7.875 },
        new("Copper", "Copper", "Metals", "Cu", "Face-centred cubic (A1)",
            "Cu is the prototype of the face-centred cubic metals: cubic close packing, twelve nearest neighbours.",
            "COD 9013014", "Suh, I.-K., Ohta, H. & Waseda, Y. (1988). J. Mater. Sci. 23, 757.", "293 K", "Copper.sin")
            { DeclaredDensity = 8.949 },
        new("Magnesium", "Magnesium", "Metals", "Mg", "Hexagonal close-packed (A3)",
            "Mg is hexagonal close-packed, with an axial ratio c/a slightly below the ideal value for touching spheres.",
            "COD 9012001", "Straumanis, M. E. (1949). J. Appl. Phys. 20, 726.", "298.15 K", "Magnesium.sin")
            { DeclaredDensity = 1.737 },

        // Ceramics
        new("Halite", "Halite (NaCl)", "Ceramics", "Cl Na", "Rock salt (B1)",
            "NaCl is the prototype of the rock salt structure: two interpenetrating face-centred cubic lattices, both ions in octahedral coordination.",
            "COD 9003308", "Walker, D. et al. (2004). Am. Mineral. 89, 204.", "298.15 K", "Halite.sin")
            { DeclaredDensity = 2.164 },
        new("Ceria", "Ceria (CeO2)", "Ceramics", "Ce O2", "Fluorite (C1)",
            "CeO2 has the fluorite structure: Ce in cubic eightfold coordination and O in tetrahedral coordination.",
            "COD 4343161", "Artini, C. et al. (2015). Inorg. Chem. 54, 4126.", "295 K", "Ceria.sin"),
        new("Fluorite", "Fluorite (CaF2)", "Ceramics", "Ca F2", "Fluorite (C1)",
            "CaF2 is the prototype of the fluorite structure: Ca in cubic eightfold coordination and F in tetrahedral coordination.",
            "COD 2300449", "Schreyer, M. et al. (2014). J. Appl. Cryst. 47, 659.", "298 K", "Fluorite.sin")
            { DeclaredDensity = 3.181 },
        new("Diamond", "Diamond", "Ceramics", "C", "Diamond (A4)",
            "Each C is bonded to four C at the corners of a tetrahedron: two interpenetrating face-centred cubic lattices.",
            "COD 9011997", "Hom, T., Kiszenick, W. & Post, B. (1975). J. Appl. Cryst. 8, 457.", "298.15 K", "Diamond.sin")
            { DeclaredDensity = 3.516 },
        new("Graphite2H", "Graphite 2H", "Ceramics", "C", "Hexagonal graphite (A9)",
            "Graphene layers in ABAB stacking: three sp2 C-C bonds within each layer and weak bonding between the layers.",
            "COD 9011577", "Trucano, P. & Chen, R. (1975). Nature 258, 136.", NotStated, "Graphite2H.sin")
            { DeclaredDensity = 2.261 },
        new("StrontiumTitanate", "Strontium titanate (SrTiO3)", "Ceramics", "O3 Sr Ti", "Cubic perovskite (E2_1)",
            "SrTiO3 is the cubic perovskite: corner-sharing TiO6 octahedra with Sr in twelvefold coordination.",
            "COD 7212245", "Longo, V. M. et al. (2010). Phys. Chem. Chem. Phys. 12, 7566.", NotStated, "StrontiumTitanate.sin"),
        new("CalciumTitanate", "Perovskite (CaTiO3)", "Ceramics", "Ca O3 Ti", "Orthorhombic perovskite (GdFeO3 type)",
            "CaTiO3 is orthorhombic (Pbnm setting): the TiO6 octahedra are tilted with respect to the cubic perovskite.",
            "COD 9006172", "Liu, X. & Liebermann, R. C. (1993). Phys. Chem. Miner. 20, 171.", "298 K", "CalciumTitanate.sin")
            { DeclaredDensity = 4.038 },
        new("Spinel", "Spinel (MgAl2O4)", "Ceramics", "Al2 Mg O4", "Spinel (H1_1)",
            "MgAl2O4 spinel with cubic close packing of O. This sample is partially inverse: about 14% of the tetrahedral sites hold Al.",
            "COD 9002082", "Redfern, S. A. T. et al. (1999). Am. Mineral. 84, 299.", "298 K", "Spinel.sin")
            { DeclaredDensity = 3.578 },
        new("Anatase", "Anatase (TiO2)", "Ceramics", "O2 Ti", "Anatase (C5)",
            "Tetragonal TiO2 polymorph built from edge-sharing TiO6 octahedra; metastable with respect to rutile.",
            "COD 9008213", "Horn, M., Schwerdtfeger, C. F. & Meagher, E. P. (1972). Z. Kristallogr. 136, 273.", "298.15 K", "Anatase.sin")
            { DeclaredDensity = 3.894 },
        new("Rutile", "Rutile (TiO2)", "Ceramics", "O2 Ti", "Rutile (C4)",
            "The stable TiO2 polymorph: chains of edge-sharing TiO6 octahedra along c, linked by their corners.",
            "COD 9007531", "Baur, W. H. & Khan, A. A. (1971). Acta Cryst. B27, 2133.", NotStated, "Rutile.sin")
            { DeclaredDensity = 4.248 },

        // Silicates and aluminosilicates
        new("AlphaQuartz", "alpha-Quartz", "Silicates and aluminosilicates", "O2 Si", "Low quartz (trigonal)",
            "Low quartz: a framework of corner-sharing SiO4 tetrahedra forming helices along c.",
            "COD 2300370", "Lignie, A. et al. (2012). J. Appl. Cryst. 45, 272.", "298 K", "AlphaQuartz.sin")
            { DeclaredDensity = 2.644 },
        new("AlphaCristobalite", "alpha-Cristobalite", "Silicates and aluminosilicates", "O2 Si", "Low cristobalite (tetragonal)",
            "The low-temperature form of cristobalite: a framework of corner-sharing SiO4 tetrahedra.",
            "COD 9009686", "Pluth, J. J., Smith, J. V. & Faber, J. (1985). J. Appl. Phys. 57, 1045.", "296 K", "AlphaCristobalite.sin")
            { DeclaredDensity = 2.331 },
        new("Forsterite", "Forsterite (Mg2SiO4)", "Silicates and aluminosilicates", "Mg2 O4 Si", "Olivine",
            "The Mg end member of the olivine series: isolated SiO4 tetrahedra with Mg in two octahedral sites.",
            "COD 9000319", "Smyth, J. R. & Hazen, R. M. (1973). Am. Mineral. 58, 588.", "298.15 K", "Forsterite.sin")
            { DeclaredDensity = 3.219 },
        new("Zircon", "Zircon (ZrSiO4)", "Silicates and aluminosilicates", "O4 Si Zr", "Zircon",
            "Tetragonal orthosilicate: isolated SiO4 tetrahedra and Zr in eightfold coordination.",
            "COD 9005518", "Kolesov, B. A., Geiger, C. A. & Armbruster, T. (2001). Eur. J. Mineral. 13, 939.", NotStated, "Zircon.sin")
            { DeclaredDensity = 4.67 },
        new("Kyanite", "Kyanite (Al2SiO5)", "Silicates and aluminosilicates", "Al2 O5 Si", "Kyanite",
            "The triclinic Al2SiO5 polymorph, stable at high pressure: all Al in octahedral coordination.",
            "COD 9000720", "Winter, J. K. & Ghose, S. (1979). Am. Mineral. 64, 573.", "298.15 K", "Kyanite.sin")
            { DeclaredDensity = 3.666 },
        new("Andalusite", "Andalusite (Al2SiO5)", "Silicates and aluminosilicates", "Al2 O5 Si", "Andalusite",
            "The orthorhombic Al2SiO5 polymorph stable at low pressure: half of the Al in fivefold coordination.",
            "COD 9000715", "Winter, J. K. & Ghose, S. (1979). Am. Mineral. 64, 573.", "298.15 K", "Andalusite.sin")
            { DeclaredDensity = 3.143 },
        new("Sillimanite", "Sillimanite (Al2SiO5)", "Silicates and aluminosilicates", "Al2 O5 Si", "Sillimanite",
            "The orthorhombic Al2SiO5 polymorph stable at high temperature: half of the Al in tetrahedral coordination.",
            "COD 9000710", "Winter, J. K. & Ghose, S. (1979). Am. Mineral. 64, 573.", "298.15 K", "Sillimanite.sin")
            { DeclaredDensity = 3.239 },
        new("Kaolinite", "Kaolinite", "Silicates and aluminosilicates", "Al2 H4 O9 Si2", "1:1 layer silicate (kaolin group)",
            "Al2Si2O5(OH)4: a sheet of SiO4 tetrahedra bonded to a sheet of AlO2(OH)4 octahedra. This structure comes from a first-principles (DFT) calculation and includes the H positions.",
            "COD 1550598", "Richard, D. & Rendtorff, N. M. (2019). Appl. Clay Sci. 169, 67.", NotStated, "Kaolinite.sin"),
        new("Muscovite", "Muscovite 2M1", "Silicates and aluminosilicates", "Al3 K O12 Si3", "Dioctahedral mica (2M1 polytype)",
            "KAl2(AlSi3O10)(OH)2. The source does not locate H, so the inscription and its formula carry no H; the tetrahedral sites are mixed Si/Al.",
            "COD 9000837", "Richardson, S. M. & Richardson, J. W. (1982). Am. Mineral. 67, 69.", NotStated, "Muscovite.sin")
            { DeclaredDensity = 2.818 },
        new("Albite", "Low albite (NaAlSi3O8)", "Silicates and aluminosilicates", "Al Na O8 Si3", "Feldspar (triclinic)",
            "Ordered low albite, the Na end member of the plagioclase series: a framework of SiO4 and AlO4 tetrahedra.",
            "COD 9001257", "Armbruster, T. et al. (1990). Am. Mineral. 75, 135.", NotStated, "Albite.sin")
            { DeclaredDensity = 2.623 },

        // Extra
        new("CesiumChloride", "Cesium chloride (CsCl)", "Extra", "Cl Cs", "Cesium chloride (B2)",
            "Two interpenetrating simple cubic lattices: each ion in cubic eightfold coordination.",
            "COD 9008789", "Wyckoff, R. W. G. (1963). Crystal Structures 1, 85.", NotStated, "CesiumChloride.sin")
            { DeclaredDensity = 3.989 },
        new("Sphalerite", "Sphalerite (ZnS)", "Extra", "S Zn", "Zinc blende (B3)",
            "Cubic ZnS: Zn and S each in tetrahedral coordination, the diamond structure with two kinds of atom.",
            "COD 9000107", "Skinner, B. J. (1961). Am. Mineral. 46, 1399.", NotStated, "Sphalerite.sin")
            { DeclaredDensity = 4.09 },
        new("Wurtzite", "Wurtzite (ZnS)", "Extra", "S Zn", "Wurtzite (B4)",
            "Hexagonal ZnS: the same tetrahedral coordination as sphalerite, with ABAB stacking of the close-packed layers.",
            "COD 1100044", "Kisi, E. H. & Elcombe, M. M. (1989). Acta Cryst. C45, 1867.", NotStated, "Wurtzite.sin"),
        new("Corundum", "Corundum (Al2O3)", "Extra", "Al2 O3", "Corundum (D5_1)", "alpha-Al2O3: hexagonal close packing of O with Al in two thirds of the octahedral sites.",
            "COD 9007496", "Lewis, J., Schwarzenbach, D. & Flack, H. D. (1982). Acta Cryst. A38, 733.", NotStated, "Corundum.sin")
            { DeclaredDensity = 3.984 }
    ];

    /// <summary>
    /// Each void preset copies a metal from presets under the key of that metal plus "Voids" and
    /// reads the resource of the same name, such as "CopperVoids.sin". Everything not set in
    /// WithVoids is carried over from the metal, including Group "Metals", Source and
    /// DeclaredDensity. WithVoids finds the metal with Single, so presets must be initialised above
    /// this field and each metal key must occur there exactly once.
    /// </summary>
    private static readonly IReadOnlyList<CrystalPreset> voidPresets =
    [
        WithVoids("AlphaPolonium", "Simple cubic with cubic void", "Simple cubic (A_h) with its void",
            "alpha-Po with the cubic void at the cube centre (Va, 1b): one void per atom, in eightfold coordination."),
        WithVoids("AlphaIron", "BCC with octahedral and tetrahedral voids", "Body-centred cubic (A2) with its voids",
            "alpha-Fe with the octahedral (Va, 6b) and tetrahedral (Va, 12d) voids. Both are distorted: the octahedron is flattened along one cube edge."),
        WithVoids("Copper", "FCC with octahedral and tetrahedral voids", "Face-centred cubic (A1) with its voids",
            "Cu with the octahedral (Va, 4b) and tetrahedral (Va, 8c) voids of cubic close packing: one octahedral and two tetrahedral voids per atom."),
        WithVoids("Magnesium", "HCP with octahedral and tetrahedral voids", "Hexagonal close-packed (A3) with its voids",
            "Mg with the octahedral (Va, 2a) and tetrahedral (Va, 4f) voids of hexagonal close packing: one octahedral and two tetrahedral voids per atom.")
    ];

    // The metals, then their void presets, then all other presets.
    private static readonly IReadOnlyList<CrystalPreset> listing =
        [.. presets.Where(p => p.Group == "Metals"), .. voidPresets, .. presets.Where(p => p.Group != "Metals")];

    /// <summary>
    /// These alloys are not part of Listing. They appear only through OrderedAlloyPresets,
    /// ToolListing and CrystallographyListing.
    /// </summary>
    private static readonly IReadOnlyList<CrystalPreset> orderedAlloyPresets =
    [
        new("CuZn", "beta-Brass (CuZn)", "Ordered alloys", "Cu Zn", "Cesium chloride (B2)",
            "Ordered beta-brass: Cu on the cube corners and Zn at the cube centre, each atom with eight unlike nearest neighbours.",
            "COD 9008814", "Wyckoff, R. W. G. (1963). Crystal Structures 1, 85.", NotStated, "CuZn.sin") { DeclaredDensity = 8.382 },
        new("Cu3Au", "Auricupride (Cu3Au)", "Ordered alloys", "Au Cu3", "Cu3Au (L1_2)",
            "Ordered Cu3Au: Au on the cube corners and Cu on the face centres, a face-centred cubic packing with ordered species.",
            "COD 9013496", "Megaw, H. D. (1973). Crystal Structures: A Working Approach, 89.", NotStated, "Cu3Au.sin") { DeclaredDensity = 12.303 }
    ];

    // The listing followed by the ordered alloys.
    private static readonly IReadOnlyList<CrystalPreset> toolListing = [.. listing, .. orderedAlloyPresets];

    /// <summary>
    /// These presets appear only in CrystallographyListing and are not part of All or Listing.
    /// AdpOf also searches this list (Scheelite comes from here), so it must stay above adpPresets.
    /// Some entries share the groups Ceramics and Silicates and aluminosilicates with base presets,
    /// and BuildCrystallographyListing merges them with those groups.
    /// </summary>
    private static readonly IReadOnlyList<CrystalPreset> crystallographyPresets =
    [
        new("GammaIron", "gamma-Iron (austenite)", "Iron polymorphs", "Fe", "Face-centred cubic (A1)",
            "gamma-Fe, stable between 1185 and 1667 K: cubic close packing with twelve nearest neighbours, the structure that dissolves C in its octahedral voids. Cell measured at 1347 K; the source gives no displacement parameter, so Fe carries the default Uiso of 0.003 Å².",
            "COD 9012709", "Basinski, Z. S., Hume-Rothery, W. & Sutton, A. L. (1955). Proc. R. Soc. London A 229, 459.", "1347 K", "GammaIron.sin")
            { DeclaredDensity = 7.616 },
        new("DeltaIron", "delta-Iron", "Iron polymorphs", "Fe", "Body-centred cubic (A2)",
            "delta-Fe, stable from 1667 K to the melting point: body-centred cubic again, like ferrite, with a larger cell from the thermal expansion. Cell measured at 1705 K; the source gives no displacement parameter, so Fe carries the default Uiso of 0.003 Å².",
            "COD 9013487", "Basinski, Z. S., Hume-Rothery, W. & Sutton, A. L. (1955). Proc. R. Soc. London A 229, 459.", "1705 K", "DeltaIron.sin")
            { DeclaredDensity = 7.389 },
        new("EpsilonIron", "epsilon-Iron", "Iron polymorphs", "Fe", "Hexagonal close-packed (A3)",
            "epsilon-Fe, stable above about 13 GPa: hexagonal close packing, the high-pressure form thought to dominate the inner core of the Earth. Cell measured at 61 GPa and 300 K; the source gives no displacement parameter, so Fe carries the default Uiso of 0.003 Å².",
            "COD 9006656", "Dubrovinsky, L. S. et al. (1999). Phys. Chem. Miner. 26, 539.", "300 K", "EpsilonIron.sin")
            { DeclaredDensity = 10.24, Pressure = "61 GPa" },
        new("GadoliniumOrthoferrite", "Gadolinium orthoferrite (GdFeO3)", "Ceramics", "Fe Gd O3", "Orthorhombic perovskite (GdFeO3 type)",
            "The prototype of the orthorhombic perovskites (Pbnm setting): FeO6 octahedra tilted in the a-a-c+ pattern of Glazer. The source gives neither the temperature nor displacement parameters.",
            "COD 1528359", "Blasco, J., Stankiewicz, J. & Garcia, J. (2006). J. Solid State Chem. 179, 898.", NotStated, "GadoliniumOrthoferrite.sin"),
        new("Hemimorphite", "Hemimorphite (Zn4Si2O7(OH)2·H2O)", "Silicates and aluminosilicates", "H2 O9 Si2 Zn4", "Sorosilicate",
            "A sorosilicate: pairs of SiO4 tetrahedra sharing one corner (Si2O7 groups) linked by ZnO3(OH) tetrahedra. Anisotropic U from the source.",
            "COD 9005312", "Libowitzky, E. et al. (1997). Eur. J. Mineral. 9, 803.", "293 K", "Hemimorphite.sin")
            { DeclaredDensity = 3.414 },
        new("Beryl", "Beryl (Be3Al2Si6O18)", "Silicates and aluminosilicates", "Al2 Be3 O18 Si6", "Cyclosilicate",
            "A cyclosilicate: rings of six SiO4 tetrahedra, each sharing two O, stacked along c into open channels and linked by Be in tetrahedra and Al in octahedra. Isotropic U from the source.",
            "COD 9001018", "Hazen, R. M., Au, A. Y. & Finger, L. W. (1986). Am. Mineral. 71, 977.", NotStated, "Beryl.sin")
            { DeclaredDensity = 2.646 },
        new("Diopside", "Diopside (CaMgSi2O6)", "Silicates and aluminosilicates", "Ca Mg O6 Si2", "Single-chain inosilicate (clinopyroxene)",
            "A pyroxene: single chains of SiO4 tetrahedra along c, each sharing two O, linked by Mg in octahedra and Ca in eightfold coordination. Isotropic U from the source.",
            "COD 1000007", "Thompson, R. M. & Downs, R. T. (2008). Am. Mineral. 93, 177.", NotStated, "Diopside.sin")
            { DeclaredDensity = 3.279 },
        new("Tremolite", "Tremolite (Ca2Mg5Si8O22(OH)2)", "Silicates and aluminosilicates", "Ca2 H2 Mg5 O24 Si8", "Double-chain inosilicate (amphibole)",
            "An amphibole: double chains of SiO4 tetrahedra along c, half of them sharing two O and half sharing three, with Mg in the M1 to M3 octahedra and Ca in M4. Anisotropic U from the source.",
            "COD 9001780", "Yang, H. & Evans, B. W. (1996). Am. Mineral. 81, 1117.", "295 K", "Tremolite.sin")
            { DeclaredDensity = 2.977 },
        new("Ferberite", "Ferberite (FeWO4)", "Tungstates and zirconia", "Fe O4 W", "Wolframite",
            "The Fe end member of the wolframite series: zigzag chains of edge-sharing WO6 octahedra alternating with chains of FeO6 octahedra. Isotropic U from the source.",
            "COD 9000224", "Escobar, C. et al. (1971). Am. Mineral. 56, 489.", NotStated, "Ferberite.sin")
            { DeclaredDensity = 7.469 },
        new("Scheelite", "Scheelite (CaWO4)", "Tungstates and zirconia", "Ca O4 W", "Scheelite",
            "Tetragonal CaWO4: isolated WO4 tetrahedra and Ca in eightfold coordination. Anisotropic U from the source.",
            "COD 9009626", "Hazen, R. M., Finger, L. W. & Mariathasan, J. W. E. (1985). J. Phys. Chem. Solids 46, 253.", NotStated, "Scheelite.sin")
            { DeclaredDensity = 6.117 },
        new("Baddeleyite", "Baddeleyite (ZrO2)", "Tungstates and zirconia", "O2 Zr", "Baddeleyite (monoclinic zirconia)",
            "Monoclinic ZrO2, the form stable at room temperature: Zr in sevenfold coordination, between the cubic fluorite and the lower coordinations. Isotropic U from the source.",
            "COD 9016714", "Howard, C. J., Hill, R. J. & Reichert, B. E. (1988). Acta Cryst. B44, 116.", NotStated, "Baddeleyite.sin")
            { DeclaredDensity = 5.81 }
    ];

    /// <summary>
    /// The AdpOf entries take the whole structure from their source preset, including ResourceName,
    /// Formula, Source and DeclaredDensity. For example, AdpGeneral reads Kyanite.sin. The three
    /// entries built with new name their own resources. Every entry here is shown with View
    /// Ellipsoids.
    /// </summary>
    private static readonly IReadOnlyList<CrystalPreset> adpPresets = [
        AdpOf("Kyanite", "AdpGeneral", "General ellipsoid: kyanite (P-1)",
            "Kyanite is triclinic, so every site is general: the six components of U are independent and each ellipsoid has its own axes. Anisotropic U from the source."),
        AdpOf("Scheelite", "AdpUniaxial", "Uniaxial ellipsoid: scheelite (W and Ca on -4)",
            "W and Ca sit on -4 axes along c: U11 = U22 and U12 = U13 = U23 = 0, an ellipsoid of revolution about c. Anisotropic U from the source."),
        AdpOf("Corundum", "AdpHexagonal", "Threefold axis, hexagonal cell: corundum (Al)",
            "Al sits on the threefold axis along c of the hexagonal cell: U11 = U22, U12 = U11/2 and U13 = U23 = 0. Anisotropic U from the source."),
        new CrystalPreset("Pyrite", "Threefold axis, cubic cell: pyrite (FeS2)", "Atomic displacement (ADP)", "Fe S2",
            "Pyrite", "Fe and S sit on -3 axes along the body diagonals of the cube: U11 = U22 = U33 and U12 = U13 = U23, an ellipsoid of revolution about [111]. Anisotropic U from the source.",
            "COD 7700358", "Zuniga-Puelles, E. et al. (2019). Dalton Trans. 48, 10703.", "295 K", "Pyrite.sin")
            { DeclaredDensity = 5.0112, View = CrystalPresetView.Ellipsoids },
        new CrystalPreset("Hydroxyapatite", "All forms in one cell: hydroxylapatite", "Atomic displacement (ADP)", "Ca5 H O13 P3", "Apatite",
            "Ca5(PO4)3OH in P63/m: O3 is general, the mirror sites have U13 = U23 = 0, and the OH oxygen lies on a threefold axis (U11 = U22 = 2 U12). H is isotropic, the rest anisotropic from the source.",
            "COD 9001233", "Hughes, J. M., Cameron, M. & Crowley, K. D. (1989). Am. Mineral. 74, 870.", NotStated, "Hydroxyapatite.sin")
            { View = CrystalPresetView.Ellipsoids },
        new CrystalPreset("Skutterudite", "Thermal and static U: skutterudite (La in a cage)", "Atomic displacement (ADP)", "Co1.26 Fe2.74 La0.743 Sb12",
            "Filled skutterudite", "La rattles in a rigid cage of Fe, Co and Sb, with the largest static U of the three sites. The static U is the lower bound of Table 4 (page 346) of the paper, taken as independent of temperature, and the thermal U is the rest of the U of the source.",
            "COD 2002953", "Chakoumakos, B. C., Sales, B. C., Mandrus, D. & Keppens, V. (1999). Acta Cryst. B55, 341.", "295 K", "Skutterudite.sin")
            { DeclaredDensity = 7.901, View = CrystalPresetView.Ellipsoids },
        new CrystalPreset("AgGaGe3Se8", "Thermal and static U: AgGaGe3Se8 (mobile Ag)", "Atomic displacement (ADP)", "Ag Ga Ge3 Se8", "Silver gallium germanium selenide",
            "Ag is mobile in a rigid framework of Ga, Ge and Se and has by far the largest U, an average model of its disordered positions. Each site carries the Debye model fitted by the source, a thermal part from its Debye temperature plus a static part that stays at absolute zero.",
            "DOI 10.1126/sciadv.adv5865", "Thorup, P. S., Stubkjaer, R. B., Huynh, K.-K., Ventrapati, P., Vosegaard, E. S., Borup, A. B. & Iversen, B. B. (2025). Sci. Adv. 11, eadv5865.", "300 K", "AgGaGe3Se8.sin")
            { View = CrystalPresetView.Ellipsoids }
    ];

    /// <summary>
    /// Each packing preset reads its own resource, named key + ".sin" (for example
    /// "PackingCubicClose.sin"), and takes its formula from the metal preset. The two single layers
    /// pass true, so their DeclaredDensity is null. The four stackings keep the density of their
    /// metal.
    /// </summary>
    private static readonly IReadOnlyList<CrystalPreset> packingPresets = [
        PackingOf("AlphaPolonium", "PackingSquareLayer", "Square layer (A)", "Square layer",
            "A square layer of equal spheres, each touching four neighbours, with the a of alpha-Po. The layers are set three a apart along c, so each one is seen alone.", true),
        PackingOf("Magnesium", "PackingCloseLayer", "Close-packed layer (A)", "Close-packed layer",
            "A close-packed layer of equal spheres, each touching six neighbours: the A layer of every close packing, with the a of Mg. The layers are set three a apart along c, so each one is seen alone.", true),
        PackingOf("AlphaPolonium", "PackingSimpleCubic", "Simple cubic stacking (AAA)", "Simple cubic (A_h)",
            "Square layers stacked straight on top of each other (AAA) along c: six nearest neighbours, the simple cubic packing of alpha-Po.", false),
        PackingOf("AlphaIron", "PackingBodyCentredCubic", "Body-centred cubic stacking (ABAB)", "Body-centred cubic (A2)",
            "Square layers stacked ABAB along c, each B sphere over a hollow of A: eight nearest neighbours, the body-centred cubic packing of alpha-Fe. Each layer is its own site.", false),
        PackingOf("Magnesium", "PackingHexagonalClose", "Hexagonal close packing (ABAB)", "Hexagonal close-packed (A3)",
            "Close-packed layers stacked ABAB along c: twelve nearest neighbours, the hexagonal close packing of Mg. Each layer is its own site.", false),
        PackingOf("Copper", "PackingCubicClose", "Cubic close packing (ABCABC)", "Face-centred cubic (A1)",
            "Close-packed layers stacked ABCABC along c, the [111] body diagonal of the cubic cell of Cu: twelve nearest neighbours, the face-centred cubic packing. Each layer is its own site.", false)
    ];

    /// <summary>
    /// CrystallographyListing adds silicates only through this array, by key. A silicate preset
    /// whose key is missing here is left out of that listing. A key here that is absent from the
    /// combined list, or occurs in it twice, makes Single throw while the type initialises.
    /// </summary>
    private static readonly string[] silicateOrder = ["Forsterite", "Zircon", "Kyanite", "Andalusite", "Sillimanite", "Hemimorphite", "Beryl", "Diopside",
        "Tremolite", "Kaolinite", "Muscovite", "AlphaQuartz", "AlphaCristobalite", "Albite"];

    /// <summary>
    /// Must stay below every list that BuildCrystallographyListing reads, silicateOrder included. A
    /// field declared later would still be null when this initialiser runs.
    /// </summary>
    private static readonly IReadOnlyList<CrystalPreset> crystallographyListing = BuildCrystallographyListing();

    /// <summary>
    /// Resources are looked up in the assembly that defines this class, whichever assembly calls
    /// ReadCell.
    /// </summary>
    private readonly Assembly assembly = typeof(CrystalPresetCatalog).Assembly;

    /// <summary>
    /// Rewrites some names and descriptions for the crystallography view, joins this with every
    /// other list, and then reorders the result group by group. The order inside each group follows
    /// the joined array, except for the silicates, which follow silicateOrder.
    /// </summary>
    private static IReadOnlyList<CrystalPreset> BuildCrystallographyListing()
    {
        // The `with` copies change only the entries in this listing. All, Listing and ToolListing
        // keep the original texts. The joined array runs toolListing, crystallographyPresets,
        // adpPresets, packingPresets. For example, the Ceramics group comes out as the base
        // ceramics in their own order, followed by GadoliniumOrthoferrite.
        var all = toolListing.Select(p => p.Key switch
        {
            "StrontiumTitanate" => p with { Name = "Strontium titanate (SrTiO3, ideal cubic)" },
            "CalciumTitanate" => p with
            {
                Name = "Perovskite (CaTiO3, orthorhombic)",
                Description = "CaTiO3 is orthorhombic (Pbnm setting): the TiO6 octahedra are tilted in the a-a-c+ pattern of Glazer with respect to the cubic perovskite."
            },
            "Forsterite" => p with { Description = "A nesosilicate (olivine), the Mg end member of the series: isolated SiO4 tetrahedra, sharing no O, with Mg in two octahedral sites." },
            "Zircon" => p with { Description = "A tetragonal nesosilicate: isolated SiO4 tetrahedra, sharing no O, and Zr in eightfold coordination." },
            "Kyanite" => p with { Description = "A nesosilicate, the triclinic Al2SiO5 polymorph stable at high pressure: isolated SiO4 tetrahedra and all Al in octahedral coordination." },
            "Andalusite" => p with { Description = "A nesosilicate, the orthorhombic Al2SiO5 polymorph stable at low pressure: isolated SiO4 tetrahedra and half of the Al in fivefold coordination." },
            "Sillimanite" => p with { Description = "The orthorhombic Al2SiO5 polymorph stable at high temperature, usually counted with the nesosilicates: half of the Al is tetrahedral and forms double chains with the SiO4 tetrahedra." },
            "Kaolinite" => p with { Description = "A phyllosilicate, Al2Si2O5(OH)4: a sheet of SiO4 tetrahedra sharing three O each, bonded to a sheet of AlO2(OH)4 octahedra. The structure comes from a first-principles (DFT) calculation and includes the H positions." },
            "Muscovite" => p with { Description = "A phyllosilicate, KAl2(AlSi3O10)(OH)2: sheets of tetrahedra sharing three O each, mixed Si/Al, around a sheet of Al octahedra. The source does not locate H, so the inscription and its formula carry no H." },
            "AlphaQuartz" => p with { Description = "A tectosilicate, low quartz: a framework of SiO4 tetrahedra sharing all four O, forming helices along c." },
            "AlphaCristobalite" => p with { Description = "A tectosilicate, the low-temperature form of cristobalite: a framework of SiO4 tetrahedra sharing all four O." },
            "Albite" => p with { Description = "A tectosilicate, ordered low albite, the Na end member of the plagioclase series: a framework of SiO4 and AlO4 tetrahedra sharing all four O." },
            _ => p
        }).Concat(crystallographyPresets).Concat(adpPresets).Concat(packingPresets).ToArray();

        // Keeps the order in which matching presets appear in the joined array.
        IEnumerable<CrystalPreset> Group(string g) => all.Where(p => p.Group == g);
        // Single throws when the key matches no preset or more than one. The ADP copies carry new
        // keys such as AdpGeneral, so Kyanite still matches once.
        CrystalPreset ByKey(string k) => all.Single(p => p.Key == k);

        // The void presets keep Group "Metals", so they land here as well, after the four plain
        // metals, because toolListing already has them in that order.
        List<CrystalPreset> list = [.. all.Where(p => p.Group == "Metals")];
        // The iron polymorphs come straight after the metals, ahead of the ceramics.
        list.AddRange(Group("Iron polymorphs"));
        list.AddRange(Group("Ceramics"));
        // Interleaves base silicates with those from crystallographyPresets in the order of
        // silicateOrder. For example, Hemimorphite sits between Sillimanite and Beryl.
        list.AddRange(silicateOrder.Select(ByKey));
        // The group strings here must match the Group values of the presets exactly; a group whose
        // name matches none of these calls is left out of the result.
        list.AddRange(Group("Tungstates and zirconia"));
        list.AddRange(Group("Extra"));
        list.AddRange(Group("Ordered alloys"));
        list.AddRange(Group("Atomic displacement (ADP)"));
        // The packing presets come last. PackingOf sets their Group to "Packing".
        list.AddRange(Group("Packing"));
        // The List is returned through the IReadOnlyList field, so callers see the result as
        // read-only.
        return list;
    }

    /// <summary>
    /// Returns only the base presets, without the void, alloy, crystallography, ADP or packing
    /// entries.
    /// </summary>
    public IReadOnlyList<CrystalPreset> All => presets;
    /// <summary>
    /// Each entry is a metal copy whose key ends in "Voids".
    /// </summary>
    public IReadOnlyList<CrystalPreset> VoidPresets => voidPresets;
    /// <summary>
    /// Starts with the metals followed by their void presets, then the remaining base groups in
    /// their declared order.
    /// </summary>
    public IReadOnlyList<CrystalPreset> Listing => listing;
///<summary>Cu3Au and beta-brass.</summary>
    public IReadOnlyList<CrystalPreset> OrderedAlloyPresets => orderedAlloyPresets;
///<summary>The listing followed by the ordered alloys.</summary>
    public IReadOnlyList<CrystalPreset> ToolListing => toolListing;
///<summary>The iron polymorphs and the further ceramics, silicates, tungstates and zirconia.</summary>
    public IReadOnlyList<CrystalPreset> CrystallographyPresets => crystallographyPresets;
///<summary>The Atomic displacement (ADP) presets.</summary>
    public IReadOnlyList<CrystalPreset> AdpPresets => adpPresets;
///<summary>The Packing presets.</summary>
    public IReadOnlyList<CrystalPreset> PackingPresets => packingPresets;
///<summary>All presets by group: metals, iron polymorphs, ceramics, silicates in their own order, tungstates and zirconia,
///extra, ordered alloys, ADP and packing.</summary>
    public IReadOnlyList<CrystalPreset> CrystallographyListing => crystallographyListing;

///<summary>An ADP preset: the structure of an existing preset under its own key, name and description, shown with
///its displacement ellipsoids.</summary>
    private static CrystalPreset AdpOf(string sourceKey, string key, string name, string description) =>
        (presets.Concat(crystallographyPresets).Single(p => p.Key == sourceKey) with
        {
            Key = key,
            Name = name,
            Group = "Atomic displacement (ADP)",
            Description = description,
            View = CrystalPresetView.Ellipsoids
        });

/// <summary>A packing preset derived from a metal: its own key, name, structure type, description and resource,
/// shown along the stacking axis. <paramref name="layer"/> leaves out the declared density of a lone layer.</summary>
    private static CrystalPreset PackingOf(string metalKey, string key, string name, string structureType, string description, bool layer = false)
    {
        var source = presets.Single(p => p.Key == metalKey);
        return source with
        {
            Key = key,
            Name = name,
            Group = "Packing",
            StructureType = structureType,
            Description = description,
            Source = $"Derived from {source.Source}",
            ResourceName = key + ".sin",
            DeclaredDensity = layer ? null : source.DeclaredDensity,
            View = CrystalPresetView.StackingAxis
        };
    }

/// <summary>A preset with its voids added, under its own name and with the voids in its description.</summary>
    private static CrystalPreset WithVoids(string metalKey, string name, string structureType, string description) =>
        presets.Single(p => p.Key == metalKey) with
        {
            Key = metalKey + "Voids",
            Name = name,
            StructureType = structureType,
            Description = description,
            ResourceName = metalKey + "Voids.sin"
        };

    /// <summary>
    /// Returns the whole text of the embedded resource named by ResourcePrefix plus the preset's
    /// ResourceName. Presets from any of the lists work, because each carries a ResourceName. The
    /// copies made by AdpOf share the resource of their source preset.
    /// </summary>
    public string ReadCell(CrystalPreset preset)
    {
        // Fails on a null preset before any resource lookup.
        ArgumentNullException.ThrowIfNull(preset);
        // For example, Copper gives "Brivirel.Business.Crystals.Presets.Copper.sin".
        var name = ResourcePrefix + preset.ResourceName;
        using Stream stream = assembly.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"Preset resource not found: {name}");
        // StreamReader reads UTF-8 unless the resource begins with a byte order mark that names
        // another encoding. The reader is disposed before the stream, in reverse order of the
        // using declarations.
        using var reader = new StreamReader(stream);
        // An empty resource yields an empty string rather than an exception.
        return reader.ReadToEnd();
    }
}
