/*
 * Holds the layout constants and view state for the DiffractionSimulatorView user control: pointer
 * tolerances in pixels, minimum panel heights and shares, a width threshold, four detachable
 * content windows and nullable remembered states.
 */
namespace Brivirel.Views.Tools;

using System;

using Avalonia;
using Avalonia.Controls;

using Brivirel.ViewModels.Tools.DiffractionSimulator;

public partial class DiffractionSimulatorView : UserControl
{
   private const double ClickSlop = 4.0;

   private const double PickHalfWindowPixels = 6.0;

   internal const double ArgandCeiling = 280;

   private const double DifferenceShare = 0.25;

   private const double DifferenceMinimum = 60;

   internal const double SceneMinHeight = 300;

   internal const double PlanesMinHeight = 480;

   internal const double PatternMinHeight = 300;

   internal const double PlanesNarrowMinHeight = 520;

   /// <summary>
   /// The two shares stand in a 4 to 3 ratio.
   /// </summary>
   private const double PlanesShare = 4;
   private const double PatternShareWithPlanes = 3;

   internal const double SidePanelsBelowWidth = 820;

   private Point? pressedAt;
   /// <summary>
   /// These are nullable, so null is a third state apart from true and false.
   /// </summary>
   private bool? planesShown;
   private bool? sideBelow;

   private DiffractionSimulatorViewModel? simulator;

   private readonly DetachableToolContent structureWindow;
   private readonly DetachableToolContent patternWindow;
   private readonly DetachableToolContent argandWindow;
   private readonly DetachableToolContent acquisitionWindow;

   private readonly Func<bool> motionEnabled;

   /// <summary>
   /// Pairs a Decorator host with its content, and is null when nothing is stored.
   /// </summary>
   private (Decorator Host, Control Content)? focused;
}
