using BaseLibrary;
using BaseLibrary.DependencyInjection;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// An object of the library kept in a folder named by its code, with its properties serialized
    /// in the folder's Properties.xml (the root element is the class name, e.g. WorkInfo).
    /// </summary>
    public abstract class ObjectToFolder : ObjectCodeID
    {
        public const string InfoXMLFileName = Pelrenia.Workspace.BrivirelWorkFiles.PropertiesFileName;

        /// <summary>Built but without a folder yet.</summary>
        protected bool isNew;
        /// <summary>Properties are being taken from a document: setters only store.</summary>
        protected bool isXmlProcess;
        protected bool isGetPropertyFromFile;
        /// <summary>Where a new object without parent will have its folder (its parent folder is the directory of this path).</summary>
        protected string temporaryFolder;
        /// <summary>The folder the object was read from, used while it has no parent.</summary>
        string folderFromLibrary;
        readonly bool isCopying;

        protected IFileServices fileServices;
        IFileTXTIO fileTXTIO;
        IWorkStorageService workStorage;
        protected IWorkStorageService WorkStorage => workStorage ??= Locator.ConstantContainer.Resolve<IWorkStorageService>();
        IFileTXTIO FileTXTIO => fileTXTIO ??= Locator.ConstantContainer.Resolve<IFileTXTIO>();

        protected static Queue<Exception> Exceptions => WorkInfoMethods.Exceptions;

        /// <summary>For the serializer and the designer: setters only store.</summary>
        protected ObjectToFolder()
        {
            isXmlProcess = true;
        }

        protected ObjectToFolder(bool isNew, bool isCopying, IPoolCodeID PoolCodeID, IFileServices fileServices, IFileTXTIO fileTXTIO, IWorkStorageService workStorage) : base(PoolCodeID)
        {
            this.isNew = isNew;
            this.isCopying = isCopying;
            this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>();
            this.fileTXTIO = fileTXTIO;
            this.workStorage = workStorage;
        }

        protected abstract string FolderParent { get; }

        [XmlIgnore]
        public string Folder => !string.IsNullOrWhiteSpace(FolderParent) && !string.IsNullOrWhiteSpace(CodeID)
            ? Path.Combine(FolderParent, CodeID)
            : folderFromLibrary;

        public override string GetFolder() => Folder;

        public string GetPropertiesFilePath() => string.IsNullOrWhiteSpace(Folder) ? null : Path.Combine(Folder, InfoXMLFileName);

        /// <summary>
        /// The code is the folder's name; the properties come from its Properties.xml when it can be read.
        /// A copied folder joins the pool only once it gets its own code.
        /// </summary>
        protected void InitialProcessFromLibrary(string folder)
        {
            folderFromLibrary = folder;
            codeID = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder));
            isGetPropertyFromFile = true;
            try
            {
                FileTXTIO.SetPathFile(Path.Combine(folder, InfoXMLFileName));
                string text = FileTXTIO.ReadTXT() ? FileTXTIO.TextResult : null;
                if (!string.IsNullOrWhiteSpace(text))
                    ReadProperties(text.TrimStart('\uFEFF'));
            }
            finally
            {
                isGetPropertyFromFile = false;
            }
            if (!isCopying)
                PoolCodeID.AddWithoutVerificationID(this);
        }

        void ReadProperties(string text)
        {
            object read;
            try
            {
                using var reader = XmlReader.Create(new StringReader(text));
                read = new XmlSerializer(GetType()).Deserialize(reader);
            }
            catch (InvalidOperationException)
            {
                // A document the serializer rejects leaves the properties unset.
                return;
            }
            isXmlProcess = true;
            foreach (PropertyInfo property in GetType().GetProperties())
                if (property.CanRead && property.CanWrite && property.GetSetMethod() is not null && property.GetCustomAttribute<XmlIgnoreAttribute>() is null)
                    property.SetValue(this, property.GetValue(read));
            isXmlProcess = false;
        }

        protected void VerifyCodeIDIsWrong()
        {
            if (!VerifyCodeID(CodeID))
                ChangeCodeID(false);
        }

        /// <summary>
        /// A new code renames the folder; a new object gets its folder once its parent folder is known.
        /// </summary>
        public override void ChangeCodeID(bool isInitial)
        {
            if (isInitial)
            {
                base.ChangeCodeID(true);
                return;
            }
            string oldFolder = Folder;
            codeID = NewCodeID();
            string newFolder = !string.IsNullOrWhiteSpace(FolderParent) ? Path.Combine(FolderParent, codeID)
                : oldFolder is null ? null : Path.Combine(Path.GetDirectoryName(oldFolder)!, codeID);
            if (newFolder is not null)
            {
                if (oldFolder is not null && oldFolder != newFolder && WorkStorage.DirectoryExists(oldFolder))
                    WorkStorage.MoveDirectory(oldFolder, newFolder);
                else if (isNew && !WorkStorage.DirectoryExists(newFolder))
                    WorkStorage.CreateDirectory(newFolder);
                if (folderFromLibrary is not null) folderFromLibrary = newFolder;
                if (temporaryFolder is not null) temporaryFolder = newFolder;
                isNew = false;
            }
            if (isCopying && !PoolCodeID.HasObject(this))
                PoolCodeID.AddWithoutVerificationID(this);
            RaisePropertyChanged(nameof(CodeID));
        }

        /// <summary>Writes the properties to Properties.xml (by default the one in the object's folder).</summary>
        public void WriteProperty(string? filePath = null)
        {
            if (isXmlProcess || isGetPropertyFromFile || isNew)
                return;
            filePath ??= GetPropertiesFilePath();
            if (string.IsNullOrWhiteSpace(filePath) || !WorkStorage.DirectoryExists(Path.GetDirectoryName(filePath)!))
                return;
            using var text = new Pelrenia.Workspace.PropertiesXml.Utf8StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, NewLineChars = "\r\n" }))
                new XmlSerializer(GetType()).Serialize(writer, this);
            FileTXTIO.SetPathFile(filePath);
            if (!FileTXTIO.WriteTXT(text.ToString()) && FileTXTIO.eWrite is not null)
                lock (Exceptions) Exceptions.Enqueue(FileTXTIO.eWrite);
        }
    }
}
