using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// Classe que mantém informações relativas a qualquer trabalho, seja ele Projeto, Experimento ou comum.
    /// Pode ser desenvolvida de forma customizada, desde que respeite as regras estabelecidas de nomeação e herança em relação a elas mesmas, por exemplo:
    /// - CustomProjectInfo : ProjectInfo
    /// - CustomExperimentInfo : ExperimentInfo
    /// - CustomWorkInfo : WorkInfo
    /// Deve-se adicionar essas informações na variável esttica "WorkInfoBase.SomeOtherInfoAvailables".
    /// O nome da classe derivada de ProjectInfo, por exemplo, deve ser "CustomProjectInfo", ou seja, o nome do objeto como um todo + a string "Info".
    /// O nome da propriedade dentro da classe não possui limitações. Apenas é importante que seja XmlSerialized e respeitando todas as limitações dela.
    /// No momento da serialização, a variável deve ser Public e possuir o decorativo [XmlElement] ou [XmlArray] ou [XmlArrayItem] e suas especificações ou afins, conforme o XmlSerialization.
    /// Todos os objetos derivados de WorkInfoBase também são xmlSerializáveis. Lembre-se de que eles podem ser limitados ou restritos e evite criar objetos com recursividade. Cuidado com listas de listas de lista de lista, etc.
    /// Dentro do WorkInfoBase existe a variáavel "Children" que contém uma listagem de workinfos, indicando seus filhos. Já as suas propriedades "Title" e a demais são extraídas ou gravadas em um único arquivo Info.xml.
    /// O Info.xml só é criado e considerado a partir do momento que um título é definido.
    /// O Children é uma lista não xmlIgnore, mas para evitar problemas, ela será sempre limpa no método principal standard UpdateChildren e recriada a partir das pastas do diretório do objeto.
    /// Então não mexa na lista com Add e Remove, pois nada será aceito após qualquer um desses eventos. Talvez até afete todo sistema porque os eventos e dados serão enviados para objetos que não são de fato WorkInfoBase ou derivados. Apenas para leitura.
    /// Para desenvolver classes derivadas, existe o Pool. Use o PoolCodeID para criar classe derivadas a partir da classe original ou existente.
    /// </summary>
    public class WorkInfoBase:ObjectToFolder
    {
        /// <summary>
        /// Usar o "Size" e o "CountWorks" para enxergar a contagem.
        /// Usar o "Parent" para desenhar os trabalhos.
        /// O "Children" pode ser gerado em um novo viewmodel de projeto para dar a possibilidade de verificar cada informação.
        /// </summary>

        string oldTitle;
        [XmlIgnore]
        public bool IsReady;
        private bool isGetChildren;
        private DateTime _lastModified;
        public string Title
        {
            get { return _title; }
            set
            {
                // Setting the same value is a no-op, so no rename, CodeID change or notification
                // happens. A null value reaches Trim below and throws there.
                if (_title == value) return;
                oldTitle = _title;
                _title = value.Trim();
                // ToString returns Title, so this rejects a title that is blank after trimming and
                // puts the previous title back without raising any event.
                if (string.IsNullOrWhiteSpace(ToString()))
                {
                    _title = oldTitle;
                    return;
                }
                LastTitleChanged = DateTime.Now;

                // While the object is being read from XML, the title is only stored; CodeID
                // assignment and pool registration happen only for titles set outside
                // deserialization.
                if (!isXmlProcess)
                {
                    // A new object, or one whose CodeID fails verification, gets a fresh CodeID
                    // the first time it receives a real title, and is then registered in the pool
                    // once.
                    if (!ObjectCodeID.VerifyCodeID(CodeID) || isNew)
                    {
                        ChangeCodeID(false);
                        if (!PoolCodeID.HasObject(this))
                        {
                            // isXmlProcess is always false inside this branch, so only
                            // isGetPropertyFromFile can choose the registration that skips ID
                            // verification.
                            if (isXmlProcess || isGetPropertyFromFile)
                                PoolCodeID.AddWithoutVerificationID(this);
                            else
                                PoolCodeID.Add(this);
                        }
                    }
                }
                RaisePropertyChanged(nameof(Title));
            }
        }
        protected string _title;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }
        protected string _description;
        [XmlIgnore]
        public string Type
        {
            get
            {
                // When no explicit type is stored, the runtime class name is used, so derived
                // classes such as ProjectInfo report their own name.
                if (string.IsNullOrWhiteSpace(_type)) return GetType().Name;
                else return _type;
            }
            set { _type = value; }
        }
        protected string _type;
        [XmlIgnore]
        public int CountExperiments
        {
            // The total is this node's own count plus the totals of all descendants, recomputed on
            // every read. For example, a project with two experiments holding 3 and 4 works
            // reports 7 for CountWorks.
            get { return _countExperiments + (Children == null ? 0 : Children.Sum(x => x.CountExperiments)); }
            set
            {
                _countExperiments = value;
                RaisePropertyChanged(nameof(CountExperiments));
            }
        }
        private int _countExperiments;
        [XmlIgnore]
        public int CountWorks
        {
            get { return _countWorks + (Children == null ? 0 : Children.Sum(x => x.CountWorks)); }
            set
            {
                _countWorks = value;
                RaisePropertyChanged(nameof(CountWorks));
            }
        }
        private int _countWorks;
        [XmlIgnore]
        public double Size
        {
            // Size is in kilobytes (bytes / 1000); CountSize reads the whole folder, the children's
            // folders and the node's own subfolders (a work's .history) with it, so each file counts once.
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged(nameof(Size));
            }
        }
        private double _size;
        [XmlIgnore]
        public DateTime LastModified
        {
            get { return _lastModified; }
            set
            {
                _lastModified = value;
                RaisePropertyChanged(nameof(LastModified));
            }
        }


        /// <summary>
        /// This sets the title directly, bypassing the setter's trimming, CodeID and pool logic;
        /// the title-uniqueness code uses it so that renaming does not start the verification cycle
        /// again.
        /// </summary>
        internal void SetTitleVerifing(string newtitle)
        {
            _title = newtitle;
            RaisePropertyChanged(nameof(Title));
        }
        public DateTime LastTitleChanged { get; set; }

        protected WorkInfoBase _parent;
        private bool _isRecupered;

        protected ObservableCollection<WorkInfoBase> _children = new ObservableCollection<WorkInfoBase>();
        internal object ChildrenSyncRoot { get; } = new object();

        public WorkInfoBase() { }
        /// <summary>
        /// A brand-new item is built without a folder, and its CodeID is created up front; the
        /// setter replaces that CodeID later when the first title is given.
        /// </summary>
        protected WorkInfoBase(IPoolCodeID PoolCodeID = null, IFileServices fileServices = null, IFileTXTIO fileTXTIO = null, IWorkStorageService workStorage = null) : base(true, false, PoolCodeID, fileServices, fileTXTIO, workStorage)
        {
            Children.CollectionChanged += ChildrenChanged;
            ChangeCodeID(true);
        }
        /// <summary>
        /// Cria um WorkInfoBase a partir de uma pasta. Os filhos olham a partir de sua pasta com recursividade em todos os filhos e os demais SampleInfos derivados dele.
        /// Já as variáveis da classe serão extraídas do arquivo de PropertysFileName, caso exista e seja válido (se não estiver válido, será criado um informando os dados da classe naquele momento.
        /// As outras variáveis especificas de classes derivadas de WorkInfoBase serão extraídas conforme o método xmlSerialization.
        /// </summary>
        /// <param name="folder">Path Full</param>
        public WorkInfoBase(bool isCopying, string folder, IPoolCodeID PoolCodeID = null, IFileServices fileServices = null, IFileTXTIO fileTXTIO = null, IWorkStorageService workStorage = null) : base(false, isCopying, PoolCodeID, fileServices, fileTXTIO, workStorage)
        {
            // Order matters: properties are loaded from the folder first, then the CodeID is
            // checked, and only then can a missing title be repaired. The change handler is
            // attached last so that loading does not trigger child recalculation.
            InitialProcessFromLibrary(folder);
            VerifyCodeIDIsWrong();
            VerifyPropertiersFile(folder);
            Children.CollectionChanged += ChildrenChanged;
        }
        /// <summary>
        /// Retorna se este item foi recuperado e prepara para ser resetado caso seja false nesta próxima checagem.
        /// </summary>
        [XmlIgnore]
        public bool IsRecupered
        {
            get
            {
                // Reading this property clears the flag, so only the first read after a recovery
                // returns true.
                if (!_isRecupered) return false;
                if (_isRecupered) _isRecupered = false;
                return true;
            }
        }
        public void VerifyPropertiersFile(string folder)
        {
            // A CodeID with no title means the info file was read only in part. A placeholder
            // title is given and written back so that the item stays addressable until it is
            // renamed.
            if (string.IsNullOrWhiteSpace(Title) && !string.IsNullOrWhiteSpace(CodeID)) //Se o título estiver vazio, significa que não foi possível realizar a leitura do arquivo corretamente.
            {
                //Se houver CodeID, então possui Info.xml válido, caso contrário, significa que o Info.xml está corrompido.
                //Dessa forma será atribuido um título enquanto aguarda arrumar o xml
                Title = "RECOVERED"; //Temporário, porque será recriado depois!!!
                // A null folder makes WriteProperty use its default path.
                WriteProperty(string.IsNullOrWhiteSpace(folder) ? null : Path.Combine(folder, InfoXMLFileName));
                _isRecupered = true;
            }
        }

        #region Children
        /// <summary>
        /// Regras:
        /// 1 - Para se criar filhos desse objeto, no caso do Project, os filhos somente serão Experiments. No caso dos Experiments, os filhos somente serão Works... e no caso dos Works, não há filhos.
        /// Normalmente, somente será criado os filhos que estão contido na pasta do projeto.
        /// 2 - Só será possível pesquisar um objeto cuja palavra está no objeto propriamente dito.
        /// Por exemplo: "ESRF", retornará todos os experimentos que possuem esse termo na palavra e que serão filhos de projetos, bem como todos os works que possuem esse termo na palavra e que serão filhos de experimentos.
        /// </summary>
        [XmlIgnore]
        public WorkInfoBase Parent { get { return _parent; } }
        [XmlIgnore]
        public ObservableCollection<WorkInfoBase> Children { get { return _children; } }

        public WorkInfoBase GetParent() => Parent;
        protected void SetParent(WorkInfoBase value)
        {
            _parent = value;
            // A new item dropped under a parent before it had a title kept its initial CodeID.
            // Once it has a title, the CodeID is regenerated against its new parent.
            if (isNew) // Um novo objeto que todavia não possui título e foi arrastado, não existia o parent e então não ocorreu a alteração do CodeID
            {
                if (!string.IsNullOrWhiteSpace(Title))
                    ChangeCodeID(false);
            }
        }
        public virtual void KillAllChildren()
        {
            if (Children != null && Children.Count > 0)
            {
                for (int i = 0; i < Children.Count; i++)
                    Children[i].KillAllChildren();
            }
        }
        public bool IsDescendent(WorkInfoBase info)
        {
            if (Children == null || Children.Count == 0)
                return false;
            // All direct children are checked before going deeper, so the search is breadth-first
            // for each level.
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] == info)
                    return true;
            }
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i].IsDescendent(info))
                    return true;
            }
            return false;
        }
        public bool IsOrIsDescendent(WorkInfoBase info)
        {
            if (info == null)
                return false;
            if (info == this)
                return true;
            if (Children != null)
            {
                foreach (var item in Children)
                {
                    if (item.IsOrIsDescendent(info))
                        return true;
                }
            }
            return false;
        }
        public bool IsParent(WorkInfoBase info)
        {
            if (_parent != null)
            {
                if (_parent == info)
                    return true;
                if (_parent.IsParent(info))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// All direct children are re-coded before any grandchild, so each child already has its
        /// new CodeID when its own children are processed.
        /// </summary>
        public void ChangeCodeIDChildren()
        {
            if (Children != null)
            {
                foreach (var item in Children)
                    item.ChangeCodeID(false);
                foreach (var item in Children)
                    item.ChangeCodeIDChildren();
            }
        }
        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                //Essa verificação é providenciada também na leitura do sistema inicialmente
                foreach (WorkInfoBase child in e.NewItems!)
                {
                    if (child != null)
                    {
                        // Adding a child to this list moves it: it is taken out of its previous
                        // parent's list first, and that removal in turn clears its parent through
                        // the other list's handler, before it is pointed at this node.
                        if (child.Parent == null)
                            child.SetParent(this);
                        else if (child.Parent != this)
                        {
                            if (child.Parent.Children.Contains(child))
                                child.Parent.Children.Remove(child);
                            child.SetParent(this);
                        }
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (WorkInfoBase child in e.OldItems!)
                {
                    //Essa verificação não é providenciada em nenhum outro local. Caso nãoo exista, este filho está corrompendo os dados
                    if (child != null)
                    {
                        // Parent is cleared only if it still points here. A child that was already
                        // moved to another parent keeps its new parent.
                        if (child.Parent != null && child.Parent == this)
                            child.SetParent(null);
                    }
                }
            }
            // During a bulk load (OnStartGetChildren/OnFinishGetChildren) the per-add
            // recalculation is skipped. The caller must refresh the totals afterwards.
            if (!isGetChildren)
                ChildChanged(null);
        }
        public string GetAllTreeParent()
        {
            WorkInfoBase parent = this;
            string s = string.Empty;
            while (parent != null)
            {
                // This builds the path from the root down to this node, for example "Project >
                // Experiment > Work".
                s = parent.ToString() + (string.IsNullOrWhiteSpace(s) ? "" : " > " + s);
                parent = parent.Parent;
            }
            return s;
        }

        /// <summary>
        /// The copy gets its new folder as soon as it joins the same parent, so it must be added
        /// before the directory copy, which uses info.Folder as its destination.
        /// </summary>
        public virtual async Task<WorkInfoBase?> CopyAsync()
        {
            WorkInfoBase info;
            if (this is ProjectInfo)
                info = new ProjectInfo(FolderParent, PoolCodeID);
            else if (this is ExperimentInfo)
                info = new ExperimentInfo(PoolCodeID);
            else
                info = new WorkInfo(PoolCodeID);

            try
            {
                Parent?.Children.Add(info);
            }
            catch (GOSException err)
            {
                if (err.CanContinue) lock (Exceptions) Exceptions.Enqueue(err);
                else throw;
            }
            catch (Exception)
            { throw; }

            WorkStorage.CopyDirectory(Folder, info.Folder);

            if (info is WorkInfo)
            {
                //Só as coisas básicas e não existentes são criadas!
            }
            else
            {
                StudyFolderName.RemovePrivateFromCopy(WorkStorage, info.Folder);
                // The copied folder is scanned again to build child objects. Projects also need a
                // second pass per experiment to load the works, because each scan goes only one
                // level down.
                await WorkInfoMethods.GetChildrenInfoFromFolderAsync(null, info.Folder, info, info.GetPoolCodeID(), true, WorkStorage);
            }

            if (info is ProjectInfo)
            {
                for (int i = 0; i < info.Children.Count; i++)
                {
                    await WorkInfoMethods.GetChildrenInfoFromFolderAsync(null, info.Children[i].Folder, info.Children[i], info.GetPoolCodeID(), true, WorkStorage);
                    info.Children[i].IsReady = true;
                }
            }
            // Loaded children keep the CodeIDs of the source copy, so the whole subtree is
            // re-coded to avoid duplicates in the pool.
            info.ChangeCodeIDChildren();
            info.UpdateChildrenInfos();
            try
            {
                // The copy starts with the source's title, which is a duplicate among its
                // siblings. VerifyTitle then gives it a free name in copy mode.
                info.Title = Title.Substring(0); //Por ser o mesmo da original, o título dele será verificado
            }
            catch (GOSException err)
            {
                if (err.CanContinue) lock (Exceptions) Exceptions.Enqueue(err);
                else throw;
            }
            catch (Exception)
            { throw; }

            info.VerifyTitle(true, 'C');
            info.IsReady = true;
            return info;
        }
        public virtual GOSResult MoveTo(WorkInfoBase infoMoveTo)
        {
            //Esse Virtual existe para que o ProjectInfo possa desenvolver o método de outra forma!
            if (this is ProjectInfo)
                throw new NotImplementedException("Deveria ter chamado o Copy do ProjectInfo");
            // The only allowed moves are a work into an experiment and an experiment into a
            // project. Projects go through the override instead.
            if (((this is WorkInfo) && !(infoMoveTo is ExperimentInfo)) ||
                ((this is ExperimentInfo) && (!(infoMoveTo is ProjectInfo) || (this is ProjectInfo))))
                return new GOSResult(false, "It is not possible to move the work " + Title + " to this destination.");

            if (Parent == null)
                return new GOSResult(false, "It is not possible to move the work " + Title + ": it has no parent.");
            if (!WorkStorage.DirectoryExists(Parent.GetFolder())
                || !WorkStorage.DirectoryExists(Folder)
                || !WorkStorage.DirectoryExists(infoMoveTo.GetFolder()))
                return new GOSResult(false, "It is not possible to move the work " + Title + ": source or destination folder does not exist.");


            // The folder is moved on disk before the tree is changed, so a failed move leaves the
            // in-memory structure as it was.
            var result = WorkStorage.MoveFolder(Folder, Path.Combine(infoMoveTo.GetFolder(), Path.GetFileName(Folder)));
            if (!result.Success)
                return new GOSResult(false, result.Exception, "It is not possible to move the work " + Title + ". Check if there are open files or if it is not a system folder.");

            // Adding the item to the destination list also removes it from its old parent through
            // ChildrenChanged. Its title is then made unique among its new siblings.
            infoMoveTo.Children.Add(this);
            WorkInfoMethods.VerifyTitle(this, false, 'M');
            return new GOSResult(true);
        }
        public virtual GOSResult Delete()
        {
            // The folder is deleted first, and the item is detached from the tree and the pool
            // only if that deletion succeeds.
            var result = WorkStorage.DeleteWorkFolder(Folder);
            if (!result.Success)
                return new GOSResult(false, result.Exception, "It is not possible to delete the work " + Title + ". Check if there are open files or if it is not a system folder.");

            DetachFromLibrary();

            return new GOSResult(true);
        }
        public virtual void DetachFromLibrary()
        {
            if (Parent != null && Parent.Children != null && Parent.Children.Contains(this))
                Parent.Children.Remove(this);
            PoolCodeID.RemoveAndChildren(this);
        }

        #endregion

        #region Methods
        protected override string FolderParent
        {
            get
            {
                // A pending temporary folder takes priority over the parent's folder. With neither
                // one, the result is null.
                if (temporaryFolder.IsNotNullOrWhiteSpace())
                    return Path.GetDirectoryName(temporaryFolder);
                else if (_parent != null)
                    return Parent.GetFolder();
                return null!;
            }
        }
        private int CountExperimentsMethod()
        {
            if (this is ExperimentInfo)
                CountExperiments = 1;
            else
                RaisePropertyChanged(nameof(CountExperiments));
            return CountExperiments;
        }
        private int CountWorksMethod()
        {
            if (this is WorkInfo)
                CountWorks = 1;
            else
                RaisePropertyChanged(nameof(CountWorks));
            return CountWorks;
        }
        /// <summary>
        /// Calcula o tamanho em KiloByte de todos os arquivos da pasta
        /// </summary>
        /// <param name="folder"></param>
        private void CountSize(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
                return;
            // The directory size is read in bytes and divided by 1000 into kilobytes. For example,
            // 2,500,000 bytes give 2500.
            Size = fileServices.Directory.GetDirectorySize(folder, false) / 1000d;
        }
        /// <summary>
        /// The last write time of the files in the folder and its subfolders; default (shown empty) when it holds none.
        /// </summary>
        private void GetLastWorkModificated()
        {
            if (string.IsNullOrWhiteSpace(Folder) || !Directory.Exists(Folder))
                return;
            LastModified = new DirectoryInfo(Folder).EnumerateFiles("*", SearchOption.AllDirectories).Select(x => x.LastWriteTime).DefaultIfEmpty().Max();
        }
        public virtual void UpdateChildrenInfos()
        {
            //No caso, o método apenas atualiza as informações gerais que são extraídas dos filhos, mas em cada objeto que for derivado, será extraído outras específicas.
            ChildChanged(null);
        }
        public override string ToString()
        {
            return Title;
        }

        public void OnStartGetChildren()
        {
            isGetChildren = true;
        }
        public void OnFinishGetChildren()
        {
            isGetChildren = false;
        }


        protected virtual void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mudar esse método de acordo com a necessidade derivada dele
        }
        protected virtual void ChildChanged(WorkInfoBase? sender, params string[] propertyName)
        {
            // Se o sender (que deve ser null na ligação original) for null, então quer dizer que é do filho para baixo (ninguém é null no Linq)
            // Mudar esse método de acordo com a necessidade derivada dele
            Children?.Foreach(x => { x?.ChildChanged(sender ?? this, propertyName); });
            // When a node is refreshed by its parent, sender is never itself, so every node in the
            // subtree recomputes its own counters.
            if (sender == null || sender != this)
            {
                // An empty property list means all counters are recomputed; otherwise only the
                // named ones are.
                if (propertyName == null || propertyName.Length == 0 || propertyName.Contains(nameof(CountExperiments)))
                    CountExperimentsMethod();
                if (propertyName == null || propertyName.Length == 0 || propertyName.Contains(nameof(CountWorks)))
                    CountWorksMethod();
                if (propertyName == null || propertyName.Length == 0 || propertyName.Contains(nameof(Size)))
                    CountSize(Folder);
                if (propertyName == null || propertyName.Length == 0 || propertyName.Contains(nameof(LastModified)))
                    GetLastWorkModificated();
            }
        }
        protected override void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            // Every CodeID change is saved to the info file right away.
            if (propertyName == "CodeID")
                WriteProperty();
        }

        public virtual void SetSamples(ObservableCollection<SampleInfo> samples)
        {
            if (samples == null) throw new ArgumentNullException(nameof(samples));

            for (int i = 0; i < Children?.Count; i++)
                Children[i].SetSamples(samples);
        }
        public virtual void SetDiffractometers(ObservableCollection<DiffractometerInfo> diffractometers)
        {
            if (diffractometers == null) throw new ArgumentNullException(nameof(diffractometers));

            for (int i = 0; i < Children?.Count; i++)
                Children[i].SetDiffractometers(diffractometers);
        }

        public virtual void UpdateRelatedSamples()
        {
            Parent?.UpdateRelatedSamples();
        }
        public virtual void UpdateRelatedDiffractometers()
        {
            Parent?.UpdateRelatedDiffractometers();
        }
        #endregion

    }
}
