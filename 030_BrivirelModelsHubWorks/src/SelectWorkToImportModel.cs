using ReactiveUI;

namespace Brivirel.Models.HubWorks
{
    /// <summary>What to do with a work of an import file that the library already holds.</summary>
    public enum Choice
    {
        None,
        Replace,
        ImportNew,
    }

    /// <summary>A work of an import file whose code a work of the library already holds.</summary>
    public class SelectWorkToImportModel : ReactiveObject
    {
        public const string WorkSinFile = Pelrenia.Workspace.BrivirelWorkFiles.InscriptionFileName;
        public static Choice[] Choices { get; } = Enum.GetValues<Choice>();

        public WorkInfo WorkLibrary { get; }
        public string WorkToImportPath { get; }
        Action<Choice> choiceNotifier;
        Choice choice;
        /// <summary>None leaves the work out of the import.</summary>
        public Choice Choice
        {
            get => choice;
            set
            {
                this.RaiseAndSetIfChanged(ref choice, value);
                choiceNotifier?.Invoke(value);
            }
        }

        public SelectWorkToImportModel(WorkInfo workLibrary, string workToImportPath)
        {
            WorkLibrary = workLibrary;
            WorkToImportPath = workToImportPath;
        }

        /// <summary>Tells the list each choice made on this entry.</summary>
        public void SetChoiceNotifierAction(Action<Choice> notifier) => choiceNotifier = notifier;
    }
}
