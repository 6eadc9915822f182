using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ElmeVex;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Base.Forms;
using ReactiveUI;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.ActiveWork
{
    /// <summary>Offers the Experimental and Simulation paragraphs of the model open in the Pelrenia
    /// editor, inserts the diffractometer's FPA objects into the chosen one, and imports the FPA
    /// values of the chosen one back into the options over an assumed radius.</summary>
    public sealed class DiffractometerActiveWorkViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown both when the host reports it cannot write before the insert and again after the
        /// replace dialog closes.
        /// </summary>
        const string CannotWriteNow = "The active work cannot be written now: open a work and wait for the Pelrenia to stop.";

        /// <summary>How long the text must be unchanged before it is read again.</summary>
        internal static readonly TimeSpan ReadDelay = TimeSpan.FromMilliseconds(500);

        readonly IActiveWorkInscriptionHost? host;
        readonly IFpaInscriptionMergeService merge;
        readonly Func<DiffractometerSetup?> currentSetup;
        readonly IDialogService? dialog;
        readonly Func<Options.DiffractometerOptionsState>? readState;
        readonly Action<Options.DiffractometerOptionsState>? applyState;
        readonly Subject<Exception> faults = new();
        readonly IUIThreadServices? ui;
        readonly IScheduler readScheduler;

        /// <summary>The pending read of the text, or null.</summary>
        IDisposable? reading;

        /// <summary>The radius the field last showed as this viewmodel's own value: while the field
        /// still holds it, the live radius feeds in; once the user has typed their own value the field
        /// is theirs and is not overwritten.</summary>
        double seededRadiusMm;

        IReadOnlyList<string> experimentalNames = Array.Empty<string>();
        int selectedExperimentalIndex = -1;
        string status = string.Empty;
        double importRadiusMm;

        /// <param name="dialog">Resolved from the Locator when unset; without one, models that already
        /// have FPA objects are not replaced.</param>
        public DiffractometerActiveWorkViewModel(IActiveWorkInscriptionHost? host,
                                                 IFpaInscriptionMergeService merge,
                                                 Func<DiffractometerSetup?> currentSetup,
                                                 IObservable<bool> hasInscription,
                                                 IDialogService? dialog = null,
                                                 Func<Options.DiffractometerOptionsState>? readState = null,
                                                 Action<Options.DiffractometerOptionsState>? applyState = null,
                                                 IUIThreadServices? ui = null,
                                                 IScheduler? scheduler = null)
        {
            ArgumentNullException.ThrowIfNull(merge);
            ArgumentNullException.ThrowIfNull(currentSetup);
            ArgumentNullException.ThrowIfNull(hasInscription);
            this.host = host;
            this.merge = merge;
            this.currentSetup = currentSetup;
            this.readState = readState;
            this.applyState = applyState;
            this.ui = ui;
            readScheduler = scheduler ?? TaskPoolScheduler.Default;
            this.dialog = dialog ?? Locator.ConstantContainer.Resolve<IDialogService>();

            // Without a settings reader the radius of a default Goniometer seeds the field. That
            // seed stays the reference for deciding whether the field still belongs to this
            // viewmodel.
            seededRadiusMm = readState != null ? readState().Goniometer.PrimaryRadiusMm : new Goniometer().PrimaryRadiusMm;
            ImportRadiusMm = seededRadiusMm;
            Fields = new FormFieldSet
            {
                { nameof(ImportRadiusMm), Options.DiffractometerFieldCatalog.ImportRadius(seededRadiusMm) },
            };

            // With no host the insert can never become executable, whatever the other conditions
            // say.
            var writable = host is { } writeHost ? writeHost.CanWriteChanges : Observable.Return(false);
            var chosen = this.WhenAnyValue(x => x.SelectedExperimentalIndex, index => index >= 0);

            // Refresh only needs a host. Insert also needs a writable work, an inscription and a
            // chosen paragraph. Import needs the host and both settings delegates.
            RefreshCommand = ReactiveCommand.Create(() => Refresh(openEditor: true), Observable.Return(host is not null));
            InsertCommand = ReactiveCommand.CreateFromTask(InsertAsync, Observable.CombineLatest(writable,
                                                                                                 hasInscription,
                                                                                                 chosen,
                                                                                                 static (write, text, selected) => write && text && selected));
            // This is fixed at construction, so supplying the delegates later never enables the
            // import.
            var canImport = host != null && readState != null && applyState != null;
            ImportFromWorkCommand = ReactiveCommand.Create(ImportFromWork,
                                                           chosen.Select(selected => canImport && selected));
            Status = string.Empty;
        }

        /// <summary>While shown, the paragraph list follows the active work: it is read again once the text
        /// has been unchanged for <see cref="ReadDelay"/> (on the UI thread when one is given). Hidden, the
        /// pending read stops.</summary>
        public void SetShown(bool shown)
        {
            reading?.Dispose();
            reading = null;
            if (!shown || host is null)
                return;
            RefreshReporting();
            reading = host.InscriptionChanges.Throttle(ReadDelay, readScheduler).Subscribe(_ =>
            {
                // Posted, not waited for: the throttle calls this under its lock, which the UI thread takes when the text changes.
                if (ui is null) RefreshReporting();
                else ui.RunOnUIThreadAsync(RefreshReporting);
            });
        }

        /// <summary>Refreshes without opening the editor, reporting an error through
        /// <see cref="Faults"/> instead of throwing.</summary>
        void RefreshReporting()
        {
            // Exceptions are pushed into the faults subject rather than rethrown, so a background
            // refresh cannot end a pipeline that calls it.
            try
            {
                Refresh(openEditor: false);
            }
            catch (Exception error)
            {
                faults.OnNext(error);
            }
        }

        public IReadOnlyList<string> ExperimentalNames
        {
            get => experimentalNames;
            private set => this.RaiseAndSetIfChanged(ref experimentalNames, value, nameof(ExperimentalNames));
        }

        public int SelectedExperimentalIndex
        {
            get => selectedExperimentalIndex;
            set => this.RaiseAndSetIfChanged(ref selectedExperimentalIndex, value, nameof(SelectedExperimentalIndex));
        }

        public string Status
        {
            get => status;
            private set => this.RaiseAndSetIfChanged(ref status, value, nameof(Status));
        }

        /// <summary>The assumed radius for the import, in millimetres.</summary>
        public double ImportRadiusMm
        {
            get => importRadiusMm;
            set => this.RaiseAndSetIfChanged(ref importRadiusMm, value, nameof(ImportRadiusMm));
        }

        /// <summary>Named and constrained fields for the View to compose.</summary>
        public FormFieldSet Fields { get; }

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

        public ReactiveCommand<Unit, Unit> InsertCommand { get; }

        /// <summary>Recovers the FPA values of the chosen paragraph over <see cref="ImportRadiusMm"/> and
        /// applies what was recovered to the options; what could not be recovered is listed in
        /// <see cref="Status"/>.</summary>
        public ReactiveCommand<Unit, Unit> ImportFromWorkCommand { get; }

        /// <summary>Errors escaping the command pipelines and the silent refresh. Subscribe once at
        /// composition and surface them to the user.</summary>
        public IObservable<Exception> Faults => Observable.Merge(RefreshCommand.ThrownExceptions,
                                                                 InsertCommand.ThrownExceptions,
                                                                 ImportFromWorkCommand.ThrownExceptions,
                                                                 faults);

        /// <param name="openEditor">Reads through the editor; otherwise the inscription is only peeked.</param>
        void Refresh(bool openEditor)
        {
            // The radius is lifted while it still holds what this viewmodel showed, so a value shown
            // before the settings were loaded does not keep holding the field.
            if (readState != null && ImportRadiusMm == seededRadiusMm)
            {
                // The seed moves with the value so that the next refresh still recognises the
                // field as untouched. Once the user types a different number, the two differ and
                // the field is left alone.
                ImportRadiusMm = seededRadiusMm = readState().Goniometer.PrimaryRadiusMm;
                Fields["ImportRadiusMm"].SetDefault(seededRadiusMm);
            }
            // With no host both branches yield null, so the "no model" state is published.
            var inscription = openEditor ? host?.ReadActiveInscription() : host?.PeekActiveInscription();
            if (inscription is null)
            {
                Publish(Array.Empty<string>());
                Status = "No model is open in the Pelrenia editor.";
                return;
            }
            Publish(merge.ExperimentalNames(inscription));
            // An empty status clears any message left by an earlier command once paragraphs are
            // found again.
            Status = ExperimentalNames.Count == 0 ? "The active model has no Experimental or Simulation paragraph." : string.Empty;
        }

        /// <summary>Reads the inscription together with the chosen paragraph. Null when there is no
        /// model, or the paragraphs changed since they were offered; the new names are then published
        /// and <paramref name="changedMessage"/> is shown.</summary>
        (string inscription, int index, string paragraph)? ReadSelection(string changedMessage)
        {
            var inscription = host?.ReadActiveInscription();
            if (inscription is null)
            {
                Publish(Array.Empty<string>());
                Status = "No model is open in the Pelrenia editor.";
                return null;
            }
            var index = SelectedExperimentalIndex;
            var names = merge.ExperimentalNames(inscription);
            // The chosen index must name the same paragraph in both the fresh list and the list
            // the user saw. If the paragraphs were inserted, removed or renamed, the index would
            // point elsewhere and the operation would touch the wrong paragraph.
            if (index < 0 || index >= names.Count || index >= ExperimentalNames.Count || names[index] != ExperimentalNames[index])
            {
                // The fresh names are published so that the user can reselect before retrying.
                // Publish keeps the index if it is still in range.
                Publish(names);
                Status = changedMessage;
                return null;
            }
            return (inscription, index, names[index]);
        }

        void ImportFromWork()
        {
            if (readState is null || applyState is null)
                return;
            var read = ReadSelection("The paragraphs of the model changed. Check the selection and import again.");
            if (read is not { } reading)
                return;

            var setup = currentSetup();
            if (setup is null)
            {
                Status = "The diffractometer has no valid configuration to import onto.";
                return;
            }
            var radius = ImportRadiusMm;
            // The negated comparison also rejects NaN, which fails every comparison, as well as
            // zero and negatives. Infinity is checked separately because it passes the
            // greater-than test.
            if (!(radius > 0) || double.IsInfinity(radius))
            {
                Status = "The radius must be greater than zero.";
                return;
            }
            var entries = merge.ReadFpa(reading.inscription, reading.index);
            // Comment entries alone do not count as FPA objects. A paragraph holding only comments
            // is reported as having nothing to import.
            if (!entries.Any(entry => !entry.IsComment))
            {
                Status = reading.paragraph + " has no FPA object to import.";
                return;
            }
            var outcome = FpaImport.Recover(entries, radius, setup);
            if (outcome.Recovered.Count > 0) // never clobber back to defaults with an empty answer
                applyState(Options.FpaImportStateMapper.Apply(readState(), outcome));

            var message = outcome.Recovered.Count > 0
                ? $"Imported {outcome.Recovered.Count} values from {reading.paragraph} over R = {radius:0.###} mm."
                : "Nothing was imported from " + reading.paragraph + ".";
            // Values that could not be recovered are listed one per line below the summary, even
            // when some values were imported.
            Status = outcome.NotRecoverable.Count == 0
                ? message
                : message + Environment.NewLine + "Not imported:" + Environment.NewLine
                  + string.Join(Environment.NewLine, outcome.NotRecoverable);
        }

        /// <summary>Republishes the names, keeping the selection while it is still in range.</summary>
        void Publish(IReadOnlyList<string> names)
        {
            var previous = SelectedExperimentalIndex;
            ExperimentalNames = names;
            // An old index still in range is kept even if it now names another paragraph. An empty
            // list leaves -1, which disables insert and import.
            SelectedExperimentalIndex = previous >= 0 && previous < names.Count
                ? previous
                : names.Count > 0 ? 0 : -1;
        }

        async Task InsertAsync()
        {
            const string ReadChanged = "The paragraphs of the model changed. Check the selection and insert again.";
            if (host is null)
                return;
            // This is checked before any read so that a busy or closed work is reported without
            // touching the inscription.
            if (host.CanWriteNow is false)
            {
                Status = CannotWriteNow;
                return;
            }
            var setup = currentSetup(); // invariant: the setup the user is looking at, captured before any await
            if (setup is null)
            {
                Status = "The diffractometer has no valid configuration to insert.";
                return;
            }
            var read = ReadSelection(ReadChanged);
            if (read is not { } reading)
                return;

            // Only classes that this setup would write are considered. If none exist, the merge
            // goes ahead without asking.
            var existing = merge.ExistingClasses(reading.inscription, reading.index, setup);
            if (existing.Count > 0)
            {
                var message = reading.paragraph + " already has " + string.Join(", ", existing) + "; nothing was inserted.";
                // With no dialog to confirm with, existing objects are never replaced.
                if (dialog is null)
                {
                    Status = message;
                    return;
                }
                var confirmed = await dialog.ConfirmDialog($"Replace the existing FPA objects in {reading.paragraph} ({string.Join(", ", existing)})?",
                                                           new[] { "Replace", "Cancel" }).ConfigureAwait(true);
                // A dismissed dialog may yield something other than true, and anything but true
                // counts as a cancel.
                if (confirmed != true)
                {
                    Status = "Nothing was inserted.";
                    return;
                }
                // The work and the model may have changed while the dialog was open: merge only
                // into an unchanged inscription.
                if (host.CanWriteNow is false)
                {
                    Status = CannotWriteNow;
                    return;
                }
                var latest = host.ReadActiveInscription();
                // This compares the whole text, so any edit made while the dialog was open aborts
                // the insert, even one outside the chosen paragraph.
                if (latest is null || latest != reading.inscription)
                {
                    Status = "The model changed while you confirmed. Insert again.";
                    return;
                }
            }
            // The merge uses the setup captured before the dialog, not a fresh one, so that what
            // is written matches what the user confirmed.
            var merged = merge.Merge(reading.inscription, reading.index, setup);
            var wrote = await host.WriteToActiveWorkAsync(merged).ConfigureAwait(true);
            Status = wrote
                ? "Inserted into " + reading.paragraph + "."
                : "The model could not be written to the work. Nothing was inserted.";
        }
    }
}
