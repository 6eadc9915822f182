using ReactiveUI;
using System.Xml;
using System.Xml.Linq;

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
        /// <summary>The library work as "Project > Experiment > Work".</summary>
        public string ExistingWork { get; private set; }
        /// <summary>The work of the import file as "Project > Experiment > Work".</summary>
        public string WorkToImport { get; private set; }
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

        public void GetInformationToShow()
        {
            ExistingWork = WorkLibrary.GetAllTreeParent();
            string work = WorkToImportPath, experiment = Path.GetDirectoryName(work)!, project = Path.GetDirectoryName(experiment)!;
            WorkToImport = string.Join(" > ", new[] { project, experiment, work }.Select(TitleOf));
        }

        /// <summary>The title in the folder's Properties.xml, else the folder name.</summary>
        static string TitleOf(string folder)
        {
            string file = Path.Combine(folder, ObjectToFolder.InfoXMLFileName);
            try
            {
                if (File.Exists(file) && XDocument.Parse(File.ReadAllText(file).TrimStart('\uFEFF')).Root?.Element("Title")?.Value is { Length: > 0 } title)
                    return title;
            }
            catch (XmlException)
            {
            }
            return Path.GetFileName(folder);
        }

        /// <summary>Tells the list each choice made on this entry.</summary>
        public void SetChoiceNotifierAction(Action<Choice> notifier) => choiceNotifier = notifier;
    }
}
