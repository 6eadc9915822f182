#region using

using Brivirel.ViewModels.Crystals;

using BaseLibrary;
using Pelrenia.CIF;

#endregion

namespace Brivirel.ViewModels.Library;

/// <summary>
/// DB designer library's panel description with crystal cell parameters
/// </summary>
public class
LibraryMyCrystalsPropertiesViewModelDesign : LibraryMyCrystalsPropertiesViewModel
{
#region constructor

  /// <summary>
  /// A designer can only create this panel through a parameterless constructor, so the base view
  /// model gets an object built from an empty DBCrystal and a fresh CrystalServices, with no
  /// library data read.
  /// </summary>
  public LibraryMyCrystalsPropertiesViewModelDesign() : base(
      new(new DBCrystal(), 
         0,
         new CrystalServices())
      )
  { }

#endregion  // constructor
}// LibraryMyCrystalsPropertiesViewModelDesign

/**
  ===========================================================================
  <summary>
  The <c>LibraryMyCrystalsPropertiesViewModelDesign</c> class represents the design-time version of the 
  <c>LibraryMyCrystalsPropertiesViewModel</c>, where a default instance of <c>CrystalToShow</c> is created with an
  empty <c>DBCrystal</c> and a new <c>CrystalServices</c> instance.
  </summary>
*/
