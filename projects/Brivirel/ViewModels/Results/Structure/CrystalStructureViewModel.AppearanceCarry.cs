/*
 * Carries a user's appearance edits from one crystal appearance to the next, and holds the
 * playback, frame-caption and appearance-command handlers of the view model. CarryUserAppearance
 * diffs the current appearance against the base it was built from. It lays that difference over
 * the new base with Over, using the Diff overloads for single styles and Carry for keyed
 * dictionaries. Carry gets its edits from Layer, which drops every key whose difference equals the
 * empty style. Several private flags here are one-shot: fitViewOnNextScene and forgetViewChoices
 * are cleared by the method that reads them.
 */
using System.Collections.Immutable;
using System.Globalization;
using Brivirel.ViewModels.Base;
using ReactiveUI.Binding;
using ReactiveUI;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    /// <summary>
    /// The appearance for <paramref name="next"/> with what the user changed on top of
    /// <paramref name="previousBase"/> laid over it. Per-site, per-atom and per-bond choices are
    /// only carried when both structures have the same atoms.
    /// </summary>
    internal static CrystalAppearance CarryUserAppearance(CrystalAppearance next, CrystalAppearance current, CrystalAppearance previousBase, bool sameAtoms)
    {
        // Element, element-pair and default styles are carried whether or not the atoms match.
        // AtomDefault.LabelText is taken from current as is rather than diffed, so it replaces
        // next's label text even when the user never changed it.
        var carried = CarryViewChoices(next, current) with
        {
            ShowAnnotations = current.ShowAnnotations,
            AtomDefault = Diff(current.AtomDefault, previousBase.AtomDefault).Over(next.AtomDefault) with { LabelText = current.AtomDefault.LabelText },
            ByElement = Carry(next.ByElement, current.ByElement, previousBase.ByElement, AtomStyle.Empty, Diff, static (style, under) => style.Over(under)),
            BondDefault = Diff(current.BondDefault, previousBase.BondDefault).Over(next.BondDefault),
            ByElementPair = Carry(next.ByElementPair, current.ByElementPair, previousBase.ByElementPair, BondStyle.Empty, Diff, static (style, under) => style.Over(under)),
            PolyhedronDefault = Diff(current.PolyhedronDefault, previousBase.PolyhedronDefault).Over(next.PolyhedronDefault),
            PolyhedronByElement = Carry(next.PolyhedronByElement, current.PolyhedronByElement, previousBase.PolyhedronByElement, PolyhedronStyle.Empty, Diff, static (style, under) => style.Over(under))
        };

        // The dictionaries below are keyed by site, image, atom, bond or polyhedron. Without the
        // same atoms their keys would not refer to the same things, so only the element-level
        // layers are kept.
        if (!sameAtoms)
        {
            return carried;
        }

        return carried with
        {
            BySite = Carry(next.BySite, current.BySite, previousBase.BySite, AtomStyle.Empty, Diff, static (style, under) => style.Over(under)),
            ByImage = Carry(next.ByImage, current.ByImage, previousBase.ByImage, AtomStyle.Empty, Diff, static (style, under) => style.Over(under)),
            ByAtom = Carry(next.ByAtom, current.ByAtom, previousBase.ByAtom, AtomStyle.Empty, Diff, static (style, under) => style.Over(under)),
            ByBond = Carry(next.ByBond, current.ByBond, previousBase.ByBond, BondStyle.Empty, Diff, static (style, under) => style.Over(under)),
            RemovedBonds = next.RemovedBonds.Union(current.RemovedBonds.Except(previousBase.RemovedBonds)),
            PolyhedronBySite = Carry(next.PolyhedronBySite, current.PolyhedronBySite, previousBase.PolyhedronBySite, PolyhedronStyle.Empty, Diff, static (style, under) => style.Over(under)),
            ByPolyhedron = Carry(next.ByPolyhedron, current.ByPolyhedron, previousBase.ByPolyhedron, PolyhedronStyle.Empty, Diff, static (style, under) => style.Over(under))
        };
    }

    /// <summary>The keys whose style differs from <paramref name="previousBase"/>, each with only what changed.</summary>
    private static Dictionary<TKey, TStyle> Layer<TKey, TStyle>(ImmutableDictionary<TKey, TStyle> current, ImmutableDictionary<TKey, TStyle> previousBase, TStyle empty, Func<TStyle, TStyle, TStyle> diff)
        where TKey : notnull
    {
        // Built from a plain Dictionary because it is only read by Carry and never returned
        // outside.
        var layer = new Dictionary<TKey, TStyle>();
        // The union also visits keys the user dropped from current; a key missing on either side
        // is compared as the empty style.
        foreach (var key in current.Keys.Union(previousBase.Keys))
        {
            var change = diff(ImmutableDictionary.GetValueOrDefault(current, key, empty), ImmutableDictionary.GetValueOrDefault(previousBase, key, empty));
            // Default equality is the test, so a difference with every field unset matches empty
            // and the key is left out.
            if (!EqualityComparer<TStyle>.Default.Equals(change, empty))
            {
                layer[key] = change;
            }
        }

        return layer;
    }

    private static ImmutableDictionary<TKey, TStyle> Carry<TKey, TStyle>(ImmutableDictionary<TKey, TStyle> next, ImmutableDictionary<TKey, TStyle> current, ImmutableDictionary<TKey, TStyle> previousBase, TStyle empty, Func<TStyle, TStyle, TStyle> diff, Func<TStyle, TStyle, TStyle> over)
        where TKey : notnull
    {
        var layer = Layer(current, previousBase, empty, diff);
        // With no edits, next comes back as the same instance and no builder is allocated.
        if (layer.Count == 0)
        {
            return next;
        }

        var builder = next.ToBuilder();
        foreach (var (key, style) in layer)
        {
            // The user's difference goes on top of next's style for that key, or on top of empty
            // when next has no entry.
            var merged = over(style, ImmutableDictionary.GetValueOrDefault(next, key, empty));
            // A merge that comes out equal to empty removes the key, so the result never holds
            // empty entries.
            if (EqualityComparer<TStyle>.Default.Equals(merged, empty))
            {
                builder.Remove(key);
            }
            else
            {
                builder[key] = merged;
            }
        }

        return builder.ToImmutable();
    }

    /// <summary>
    /// Each field keeps current's value only where it differs from previous; otherwise it is null,
    /// meaning unchanged. For example, current Color red with Opacity 0.8 against previous blue
    /// with 0.8 gives Color red and Opacity null. A field cleared to null also gives null.
    /// </summary>
    private static AtomStyle Diff(AtomStyle current, AtomStyle previous) => new()
    {
        Visible = current.Visible == previous.Visible ? null : current.Visible,
        Color = current.Color != previous.Color ? current.Color : null,
        Opacity = current.Opacity == previous.Opacity ? null : current.Opacity,
        RadiusScale = current.RadiusScale == previous.RadiusScale ? null : current.RadiusScale,
        ShowLabel = current.ShowLabel == previous.ShowLabel ? null : current.ShowLabel,
        LabelText = current.LabelText == previous.LabelText ? null : current.LabelText,
        Halo = current.Halo != previous.Halo ? current.Halo : null,
        MaxBondLength = current.MaxBondLength == previous.MaxBondLength ? null : current.MaxBondLength
    };

    /// <summary>
    /// Same field-by-field rule as the atom overload, over the four bond fields.
    /// </summary>
    private static BondStyle Diff(BondStyle current, BondStyle previous) => new()
    {
        Visible = current.Visible == previous.Visible ? null : current.Visible,
        Color = current.Color != previous.Color ? current.Color : null,
        Opacity = current.Opacity == previous.Opacity ? null : current.Opacity,
        Radius = current.Radius == previous.Radius ? null : current.Radius
    };

    /// <summary>
    /// Same field-by-field rule, over the seven polyhedron face and edge fields.
    /// </summary>
    private static PolyhedronStyle Diff(PolyhedronStyle current, PolyhedronStyle previous) => new()
    {
        Visible = current.Visible == previous.Visible ? null : current.Visible,
        FaceColor = current.FaceColor != previous.FaceColor ? current.FaceColor : null,
        FaceOpacity = current.FaceOpacity == previous.FaceOpacity ? null : current.FaceOpacity,
        ShowFaces = current.ShowFaces == previous.ShowFaces ? null : current.ShowFaces,
        EdgeColor = current.EdgeColor != previous.EdgeColor ? current.EdgeColor : null,
        EdgeWidth = current.EdgeWidth == previous.EdgeWidth ? null : current.EdgeWidth,
        ShowEdges = current.ShowEdges == previous.ShowEdges ? null : current.ShowEdges
    };

    /// <summary>
    /// A null structure returns false and leaves a pending forget request in place for the next
    /// structure. The first non-null structure also snapshots the view choices, only once.
    /// </summary>
    private bool TakeForgetViewChoices(CrystalStructure structure)
    {
        if (structure is null)
        {
            return false;
        }

        firstViewChoices ??= ViewChoicesSnapshot.Of(this);
        // Read then cleared, so one request to forget view choices applies to a single structure.
        var forget = forgetViewChoices;
        forgetViewChoices = false;
        return forget;
    }

    private void FitViewIfAsked(Scene scene)
    {
        if (!fitViewOnNextScene)
        {
            return;
        }

        // The flag is consumed even when no framing follows.
        fitViewOnNextScene = false;
        // Framing happens only when the camera is not following and its current state does not
        // already contain the scene's bounding sphere (center and radius).
        if (!FollowsCamera && !CameraFitMath.Contains(Camera.State, scene.Center, scene.Radius))
        {
            Camera.Frame(scene);
        }
    }

    /// <summary>
    /// Copies the display settings of another view model. Background and outline indexes are copied
    /// only when withBackground is true.
    /// </summary>
    internal void TakeDisplayChoicesFrom(CrystalStructureViewModel other, bool withBackground)
    {
        ArgumentNullException.ThrowIfNull(other);
        Style = other.Style;
        ShowLabels = other.ShowLabels;
        BallScale = other.BallScale;
        IsPerspective = other.IsPerspective;
        ProbabilityLevel = other.ProbabilityLevel;
        DisplacementMagnification = other.DisplacementMagnification;
        PolyhedronOpacity = other.PolyhedronOpacity;
        ShowPolyhedronVertices = other.ShowPolyhedronVertices;
        ShowBondsInsidePolyhedra = other.ShowBondsInsidePolyhedra;
        ShowVoidSpheres = other.ShowVoidSpheres;
        if (!withBackground)
        {
            return;
        }

        BackgroundIndex = other.BackgroundIndex;
        OutlineIndex = other.OutlineIndex;
    }

    static CrystalStructureViewModel()
    {
        // PlaybackRates and SpeedOptions match by index, as do RepeatOptions and Repeats, so their
        // order must stay aligned.
        PlaybackRates = [ 0.25, 0.5, 1.0, 2.0, 4.0 ];
        SpeedOptions = [ "0.25×", "0.5×", "1×", "2×", "4×" ];
        RepeatOptions = [ "Loop", "Once", "Back and forth" ];
        Repeats =
        [
            SequenceRepeat.Loop,
            SequenceRepeat.Once,
            SequenceRepeat.PingPong
        ];
        var preset_names = new List<string>();
        preset_names.AddRange(AppearancePresets.All.Select(p => p.Name));
        PresetNames = preset_names.AsReadOnly();
        BondLengthOptions = [ "1.6", "1.8", "2.0", "2.2", "2.5", "3.0" ];
        var scene_options = new CrystalSceneOptions();
        // The void color comes from a default-constructed CrystalSceneOptions.
        VoidColor = scene_options.VoidColor;
        ProbabilityLevels = ProbabilityScale.Levels;
    }

    private void TogglePlaying()
    {
        IsPlaying = !IsPlaying;
    }

    private void StartSavingFrames()
    {
        FramesTask = SaveFramesAsync();
    }

    private void CancelSavingFrames()
    {
        framesCancel?.Cancel();
    }

    private void UpdateFrameInfo(PropertyValues<SceneSequence, int> v)
    {
        var sequence = v.Property1;
        HasSequence = sequence is not null;
        // The player bar is hidden while a frameLeader is set, even with a sequence present.
        IsPlayerBarVisible = sequence is not null && frameLeader is null;
        LastFrameIndex = sequence is null ? 0 : sequence.Frames.Count - 1;
        // Repeat can be changed only for the mesh sequence or the saved-frames sequence. Any other
        // sequence gets the tip saying thermal motion always loops.
        var repeatable = meshSequence is not null || sequence == framesSequence;
        IsRepeatEnabled = sequence is not null & repeatable;
        SequenceRepeatTip = sequence is not null && !repeatable
            ? "The thermal motion always loops."
            : "What the animation does at its last frame: start again, stop, or play back to the first frame.";
        // The shown index is clamped into range and made one-based. For example, with 10 frames an
        // index of 12 gives "Frame 10 of 10". Invariant culture keeps the digits the same in every
        // locale.
        FrameCaption = sequence is not null
            ? string.Create(CultureInfo.InvariantCulture, $"Frame {Math.Clamp(v.Property2, 0, sequence.Frames.Count - 1) + 1} of {sequence.Frames.Count}")
            : string.Empty;
        // The longest caption this sequence can produce, with both counts at their maximum.
        FrameCaptionWidest = sequence is not null
            ? string.Create(CultureInfo.InvariantCulture, $"Frame {sequence.Frames.Count} of {sequence.Frames.Count}")
            : string.Empty;
    }

    private void UpdatePlayText(bool playing)
    {
        PlayText = playing ? "Pause" : "Play";
    }

    private void OnPlaybackRateChanged(double _)
    {
        this.RaisePropertyChanged(nameof(SpeedIndex));
    }

    private void ApplyRepeatIndex(int index)
    {
        // The index is clamped, so an out-of-range value picks the first or last repeat mode.
        RepeatFrames(Repeats[Math.Clamp(index, 0, Repeats.Length - 1)]);
        if (meshSequence is null)
        {
            return;
        }

        // The mesh sequence is replaced by a copy with the new repeat. It is published as Sequence
        // only while at least one view is attached.
        meshSequence = meshSequence.WithRepeat(Repeats[Math.Clamp(index, 0, Repeats.Length - 1)]);
        if (attachedViews > 0)
        {
            Sequence = meshSequence;
        }
    }

    private void RaiseAppearanceChanged()
    {
        OnAppearanceChanged();
    }

    private CrystalAppearance ApplyColorSchemeLock(CrystalAppearance appearance)
    {
        // Returns the same instance when the lock is off or the scheme is already Element.
        if (!LockColorScheme || appearance.ColorScheme == AtomColorScheme.Element)
        {
            return appearance;
        }

        return appearance with { ColorScheme = AtomColorScheme.Element };
    }

    private void RunNamedAction(string name)
    {
        // TryParse also accepts numeric strings; IsDefined then rejects numbers that are not named
        // actions.
        if (Enum.TryParse<AppearanceAction>(name, out var action) && Enum.IsDefined(action))
        {
            RunAction(action, null, null);
        }
    }

    private void SetColorFromOption(AppearanceColorOption option)
    {
        // A null option, or one without a color, resets the color instead.
        if (option?.Color is Rgba color)
        {
            RunAction(AppearanceAction.SetColor, color, null);
            return;
        }

        RunAction(AppearanceAction.ResetColor, null, null);
    }

    private void SetOpacityFromText(string text)
    {
        // Parsed with invariant culture and float style, so "0.5" works while "0,5" fails and is
        // ignored.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var opacity))
        {
            RunAction(AppearanceAction.SetOpacity, null, opacity);
        }
    }

    private void SetMaxBondLengthFromText(string text)
    {
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var length))
        {
            RunAction(AppearanceAction.SetMaxBondLength, null, length);
        }
    }

    private void HideSelected()
    {
        RunAction(AppearanceAction.HideSelection, null, null);
    }

    private void RemoveSelectedBonds()
    {
        RunAction(AppearanceAction.RemoveBonds, null, null);
    }

    private void RestoreRemovedBonds()
    {
        // Clears every removed bond in one update of the appearance, without going through
        // RunAction.
        appearance.Apply(a => a with { RemovedBonds = [] }, null);
    }

    private void ShowEverything()
    {
        RunAction(AppearanceAction.ShowAll, null, null);
    }

    private void DeselectAll()
    {
        Select(null, false);
    }

    private void ApplyRowColorChoice(AppearanceRowColorChoice choice)
    {
        if (choice is not null)
        {
            SetRowColor(choice);
        }
    }

    private bool CanApplyToggles(PropertyValues<bool, bool, bool, bool> _)
    {
        // Toggle commands are disabled while syncingAppearance is set.
        return !syncingAppearance;
    }

    private void ApplyToggles(PropertyValues<bool, bool, bool, bool> v)
    {
        // The four toggles map in order to atoms, bonds, cell and polyhedron centers.
        appearance.Apply(a => a with
        {
            ShowAtoms = v.Property1,
            ShowBonds = v.Property2,
            ShowCell = v.Property3,
            ShowPolyhedronCenters = v.Property4
        }, null);
    }

    private bool CanApplyIndex(int _)
    {
        // Index commands share the same syncingAppearance guard as the toggles.
        return !syncingAppearance;
    }
}
