/*
 * Shows a structure's bond results in five tree data grids (distances, angles, site valences,
 * rigid groups and thermal bonds), each fed from the matching collection on the view model.
 * AssociatedVM builds the grid sources through InitialOperations and then hands them to the grids.
 * The sources are rebuilt only when a different view model instance arrives. Selection flows both
 * ways: picking distance or angle rows pushes the selection to the view model, and distance picks
 * also ask it to select in the drawing. When the view model reports RowsSelectedInDrawing,
 * matching distance rows are selected here, and applyingDrawingSelection keeps that change from
 * being sent back to the drawing.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;
using Avalonia.Controls.Templates;
using Brivirel.ViewModels.Results;
using Brivirel.Models.Results;
using Brivirel.Services;
using Brivirel.CustomControls;

namespace Brivirel.Views.Results;

public partial class ResultsBondsView:UserControlViewModelInterface<ResultsBondsViewModel>
{
private FlatTreeDataGridSource<BondDistanceResultsToShow>? _distancesSource;
private FlatTreeDataGridSource<BondAngleResultsToShow>? _anglesSource;
private FlatTreeDataGridSource<SiteValenceResultsToShow>? _siteValencesSource;
private FlatTreeDataGridSource<RigidGroupResultsToShow>? _rigidGroupsSource;
private FlatTreeDataGridSource<ThermalBondResultsToShow>? _thermalBondsSource;
/// <summary>
/// True once the selection and PropertyChanged handlers are attached for builtFor; it is reset
/// together with the sources when the view model changes.
/// </summary>
private bool selectionHooked;
/// <summary>
/// Set only while SelectRowsFromDrawing rewrites the distance selection, so the distances handler
/// skips SelectInDrawing and the drawing's own selection is not echoed back to it.
/// </summary>
private bool applyingDrawingSelection;
/// <summary>
/// The view model that the current sources and PropertyChanged subscription belong to; it is
/// compared by reference, so any other instance triggers a rebuild.
/// </summary>
private ResultsBondsViewModel? builtFor;

public ResultsBondsView()
{
  InitializeComponent();
}

protected override void AssociatedVM()
{
  // Must run first: the sources are created there, and on the first call the fields below are
  // still null.
  InitialOperations();

  // If vm is null, InitialOperations returns early, so the grids get whatever sources were built
  // before, or null if none were.
  listBondDistances.Source=_distancesSource;
  listBondAngles.Source=_anglesSource;
  listSiteValences.Source=_siteValencesSource;
  listRigidGroups.Source=_rigidGroupsSource;
  listThermalBonds.Source=_thermalBondsSource;
}

/// <summary>
/// Builds each grid source once per view model; later calls with the same view model keep the
/// existing columns and selection and only re-hook if never hooked.
/// </summary>
private void InitialOperations()
{
  // With no view model, nothing is built or hooked.
  if(vm==null)
  {
    return;
  }

  // A different view model instance: detach the handler from the previous one so its
  // RowsSelectedInDrawing changes no longer reselect rows here, then drop all sources so they are
  // rebuilt over the new collections and hooked again.
  if(!ReferenceEquals(builtFor,vm))
  {
    if(builtFor!=null)
    {
      builtFor.PropertyChanged-=VmPropertyChanged;
    }

    builtFor=vm;
    _distancesSource=null;
    _anglesSource=null;
    _siteValencesSource=null;
    _rigidGroupsSource=null;
    _thermalBondsSource=null;
    selectionHooked=false;
  }

  if(_distancesSource==null)
  {
    // The last two columns are templated cells, and their third argument gives each row a plain
    // string: the symmetry text, or an empty string when IsDrawn is true and "Not drawn"
    // otherwise.
    _distancesSource=new FlatTreeDataGridSource<BondDistanceResultsToShow>(vm.BondDistances)
    {
      Columns=
      {
        new TextColumn<BondDistanceResultsToShow,string>(TreeDataGridColumnHeaders.BondDistances.Central,x=>x.Central),
        new TextColumn<BondDistanceResultsToShow,string>(TreeDataGridColumnHeaders.BondDistances.Neighbor,x=>x.Neighbor),
        new TextColumn<BondDistanceResultsToShow,string>(TreeDataGridColumnHeaders.BondDistances.Distance,x=>x.DistanceWithEsdText),
        new TextColumn<BondDistanceResultsToShow,string>(TreeDataGridColumnHeaders.BondDistances.EsdSource,x=>x.EsdSource),
        new CopyableTemplateColumn<BondDistanceResultsToShow>(TreeDataGridColumnHeaders.BondDistances.Symmetry,
          new FuncDataTemplate<BondDistanceResultsToShow>((_,_)=>SymmetryCell(),false),
          row=>row.Symmetry),
        new CopyableTemplateColumn<BondDistanceResultsToShow>(TreeDataGridColumnHeaders.BondDistances.Drawing,
          new FuncDataTemplate<BondDistanceResultsToShow>((_,_)=>NotDrawnCell(),false),
          row=>row.IsDrawn?string.Empty:"Not drawn")
      }
    };
  }

  if(_anglesSource==null)
  {
    _anglesSource=new FlatTreeDataGridSource<BondAngleResultsToShow>(vm.BondAngles)
    {
      Columns=
      {
        new TextColumn<BondAngleResultsToShow,string>(TreeDataGridColumnHeaders.BondAngles.Atom1,x=>x.Neighbor1),
        new TextColumn<BondAngleResultsToShow,string>(TreeDataGridColumnHeaders.BondAngles.Central,x=>x.Central),
        new TextColumn<BondAngleResultsToShow,string>(TreeDataGridColumnHeaders.BondAngles.Atom2,x=>x.Neighbor2),
        new TextColumn<BondAngleResultsToShow,string>(TreeDataGridColumnHeaders.BondAngles.Angle,x=>x.AngleWithEsdText),
        new TextColumn<BondAngleResultsToShow,string>(TreeDataGridColumnHeaders.BondAngles.EsdSource,x=>x.EsdSource)
      }
    };
  }

  if(_siteValencesSource==null)
  {
    _siteValencesSource=new FlatTreeDataGridSource<SiteValenceResultsToShow>(vm.SiteValences)
    {
      Columns=
      {
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.Site,x=>x.Site),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.Ion,x=>x.Ion),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.Nox,x=>x.NoxText),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.BondValenceSum,x=>x.BondValenceSumText),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.Deviation,x=>x.DeviationText),
        new TextColumn<SiteValenceResultsToShow,int>(TreeDataGridColumnHeaders.SiteValences.Coordination,x=>x.CoordinationNumber),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.MeanDistance,x=>x.MeanDistanceText),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.ShannonDistance,x=>x.ShannonDistanceText),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.BaurDistortion,x=>x.BaurDistortionText),
        SeverityColumn.Create<SiteValenceResultsToShow>(TreeDataGridColumnHeaders.SiteValences.Flag,x=>x.Level),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.Note,x=>x.Note),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.BondValenceSumCorrected,x=>x.BondValenceSumCorrectedText),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.BondValenceSumDifferential,x=>x.BondValenceSumDifferentialText),
        new TextColumn<SiteValenceResultsToShow,string>(TreeDataGridColumnHeaders.SiteValences.DebyeTemperature,x=>x.DebyeTemperatureText)
      }
    };
  }

  // Allows multi-row selection; this runs on every call, including when the source was reused.
  _siteValencesSource.RowSelection!.SingleSelect=false;

  if(_rigidGroupsSource==null)
  {
    _rigidGroupsSource=new FlatTreeDataGridSource<RigidGroupResultsToShow>(vm.RigidGroups)
    {
      Columns=
      {
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Central,x=>x.Central),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Model,x=>x.Model),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Members,x=>x.Members),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Shared,x=>x.Shared),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.PaulingStrength,x=>x.PaulingStrengthText),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Translation,x=>x.TranslationText),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Libration,x=>x.LibrationText),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Screw,x=>x.ScrewText),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.FitWR,x=>x.FitWRText),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.DataParameters,x=>x.DataParametersText),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Indeterminate,x=>x.Indeterminate),
        new TextColumn<RigidGroupResultsToShow,string>(TreeDataGridColumnHeaders.RigidGroups.Note,x=>x.Note)
      }
    };
  }

  if(_thermalBondsSource==null)
  {
    _thermalBondsSource=new FlatTreeDataGridSource<ThermalBondResultsToShow>(vm.ThermalBonds)
    {
      Columns=
      {
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Central,x=>x.Central),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Neighbor,x=>x.Neighbor),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Symmetry,x=>x.Symmetry),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Model,x=>x.Model),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Distance,x=>x.DistanceText),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Corrected,x=>x.CorrectedText),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Riding,x=>x.RidingText),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Rider,x=>x.Rider),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Differential,x=>x.DifferentialText),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Hirshfeld,x=>x.HirshfeldText),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Tolerance,x=>x.ToleranceText),
        new TextColumn<ThermalBondResultsToShow,string>(TreeDataGridColumnHeaders.ThermalBonds.Note,x=>x.Note)
      }
    };
  }

  // Distances and angles both allow several rows at once, and PublishBondSelection sends all
  // selected items of both grids together.
  _distancesSource.RowSelection!.SingleSelect=false;
  _anglesSource.RowSelection!.SingleSelect=false;

  // AssociatedVM may run more than once, and the sources are reused, so the handlers below must be
  // attached only once per view model or each selection change would publish several times. A
  // different view model gets new sources and handlers.
  if(selectionHooked)
  {
    return;
  }

  selectionHooked=true;

  // Any change in the distance selection, whether from the user or from SelectRowsFromDrawing,
  // republishes both grids' selections; only changes made outside SelectRowsFromDrawing also call
  // SelectInDrawing.
  _distancesSource.RowSelection!.SelectionChanged+=(_,_)=>
  {
    PublishBondSelection();

    if(!applyingDrawingSelection)
    {
      vm?.SelectInDrawing();
    }
  };

  // Angle changes only publish and never drive the drawing selection here.
  _anglesSource.RowSelection!.SelectionChanged+=(_,_)=>
  {
    PublishBondSelection();
  };

  // This subscription is detached again in the view-model-change branch above; vm was checked
  // non-null at the top of the method.
  vm!.PropertyChanged+=VmPropertyChanged;
}

private void VmPropertyChanged(object? sender,System.ComponentModel.PropertyChangedEventArgs e)
{
  // Other property changes are ignored.
  if(e.PropertyName==nameof(ResultsBondsViewModel.RowsSelectedInDrawing))
  {
    SelectRowsFromDrawing();
  }
}

private void PublishBondSelection()
{
  // OfType keeps only items of each grid's row type; nothing is sent when vm is null.
  vm?.SetBondSelection(
    _distancesSource!.RowSelection!.SelectedItems.OfType<BondDistanceResultsToShow>(),
    _anglesSource!.RowSelection!.SelectedItems.OfType<BondAngleResultsToShow>());
}

/// <summary>
/// Builds the symmetry cell without using the template's row argument: it watches its own
/// DataContext, casts it to BondDistanceResultsToShow, and binds Symmetry as the text and
/// SymmetryTip as the tooltip; a DataContext of another type yields null for both.
/// </summary>
private static Control SymmetryCell()
{
  var label=new Avalonia.Controls.TextBlock{ VerticalAlignment=Avalonia.Layout.VerticalAlignment.Center };

  var rows=label.GetObservable(Control.DataContextProperty).Select(d=>d as BondDistanceResultsToShow);

  label.Bind(Avalonia.Controls.TextBlock.TextProperty,rows.Select(r=>r?.Symmetry));
  label.Bind(Avalonia.Controls.ToolTip.TipProperty,rows.Select(r=>r?.SymmetryTip));

  return label;
}

private static Control NotDrawnCell()
{
  var icon=new Avalonia.Controls.PathIcon{ Width=16,Height=16 };
  // The icon geometry and brushes come from resource observables, so they follow later changes to
  // those resources instead of being read once.
  icon.Bind(Avalonia.Controls.PathIcon.DataProperty,icon.GetResourceObservable("icon_trash"));
  icon.Bind(Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,icon.GetResourceObservable("Brivirel.Brush.TextMuted"));

  var label=new Avalonia.Controls.TextBlock{ Text="Not drawn",VerticalAlignment=Avalonia.Layout.VerticalAlignment.Center };
  label.Bind(Avalonia.Controls.TextBlock.ForegroundProperty,label.GetResourceObservable("Brivirel.Brush.TextMuted"));

  var cell=new Avalonia.Controls.StackPanel{ Orientation=Avalonia.Layout.Orientation.Horizontal,Spacing=4 };
  cell.Children.Add(icon);
  cell.Children.Add(label);

  var row=cell.GetObservable(Control.DataContextProperty).Select(d=>d as BondDistanceResultsToShow);

  // Switch moves to a new inner stream each time the DataContext changes and disposes the old one,
  // which removes the PropertyChanged handler from the previous row. StartWith gives the current
  // value at once, any PropertyChanged re-reads IsDrawn, and a null or non-distance DataContext
  // hides the cell.
  cell.Bind(Avalonia.Visual.IsVisibleProperty,
    System.Reactive.Linq.Observable.Switch(row.Select(r=>r==null
      ?Observable.Return(false)
      :Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler,System.ComponentModel.PropertyChangedEventArgs>(h=>r.PropertyChanged+=h,h=>r.PropertyChanged-=h)
        .Select(_=>!r.IsDrawn)
        .StartWith(!r.IsDrawn))));

  return cell;
}

private void SelectRowsFromDrawing()
{
  if(vm==null || _distancesSource?.RowSelection is null)
  {
    return;
  }

  // The HashSet gives constant-time membership tests inside the loop. For example,
  // RowsSelectedInDrawing {5, 9} against rows whose Row values are 3, 5, 7, 9 at positions 0 to 3
  // selects indexes 1 and 3.
  var rows=new HashSet<int>(vm.RowsSelectedInDrawing);

  applyingDrawingSelection=true;

  try
  {
    // Clearing first makes the grid match the drawing exactly rather than adding to the current
    // selection; Clear and each Select raise SelectionChanged, so PublishBondSelection runs at
    // every step.
    _distancesSource.RowSelection.Clear();

    for(var i=0; i<vm.BondDistances.Count; i++)
    {
      if(rows.Contains(vm.BondDistances[i].Row))
      {
        // i is the row's position in vm.BondDistances, the collection the source was built over,
        // while Row is the value matched against the drawing.
        _distancesSource.RowSelection.Select(new IndexPath(i));
      }
    }
  }
  finally
  {
    // The finally block resets the flag even if selecting throws; otherwise later user selections
    // would never reach SelectInDrawing.
    applyingDrawingSelection=false;
  }
}
}
