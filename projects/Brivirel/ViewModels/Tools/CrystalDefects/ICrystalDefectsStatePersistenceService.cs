/*
 * Declares the crystal-defects tool's choices for colouring atoms, bond arrows, displacement part
 * and strain component, plus a contract that loads and saves that tool's state by folder.
 */
namespace Brivirel.ViewModels.Tools.CrystalDefects;

public enum DefectColorMode
{
    Class,
    Element,
    Displacement,
    Dilatation,
    ShearStress,
    VolumetricStrain,
    VonMisesStrain,
    StrainComponent,
}

public enum DefectBondArrows
{
    None,
    BondLengthChange,
    AlongBurgers,
}

public enum DefectDisplacementPart
{
    Total,
    Elastic,
    Plastic,
}

public enum DefectStrainComponent
{
    XX,
    YY,
    ZZ,
    XY,
    XZ,
    YZ,
    RotationZ,
}

public interface ICrystalDefectsStatePersistenceService
{
    CrystalDefectsState Load(string folder);
    void Save(string folder, CrystalDefectsState state);
}
