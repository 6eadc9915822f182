using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using ReactiveUI;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// Anything of the library known by a code: a letter for its kind (P project, E experiment,
    /// W work, S sample, D diffractometer, R radiation) and ten digits. The pool holds every code in use.
    /// </summary>
    public abstract class ObjectCodeID : ReactiveObject
    {
        public const int SizeCodeID = Pelrenia.Workspace.LibraryCodes.Length;

        protected string codeID;
        [XmlIgnore]
        public string CodeID
        {
            get { return codeID; }
            protected set
            {
                codeID = value;
                RaisePropertyChanged(nameof(CodeID));
            }
        }

        IPoolCodeID? poolCodeID;
        [XmlIgnore]
        protected IPoolCodeID PoolCodeID => poolCodeID ??= Locator.ConstantContainer.Resolve<IPoolCodeID>();

        protected ObjectCodeID() { }
        protected ObjectCodeID(IPoolCodeID? PoolCodeID)
        {
            poolCodeID = PoolCodeID;
        }

        public IPoolCodeID GetPoolCodeID() => PoolCodeID;

        public abstract string GetFolder();

        public static bool VerifyCodeID(string code) => Pelrenia.Workspace.LibraryCodes.Verify(code);

        char CodePrefix => this switch
        {
            ProjectInfo => 'P',
            ExperimentInfo => 'E',
            WorkInfo => 'W',
            SampleInfo => 'S',
            DiffractometerInfo => 'D',
            _ => 'R',
        };

        /// <summary>A code of this kind that no object of the pool holds.</summary>
        protected string NewCodeID()
        {
            string code;
            do code = CodePrefix + NumbersMethods.GenerateCodeID(SizeCodeID - 1);
            while (PoolCodeID?.HasCode(code) == true);
            return code;
        }

        /// <summary>
        /// Gives the object a fresh code; the initial one is only stored, a later one is announced.
        /// </summary>
        public virtual void ChangeCodeID(bool isInitial)
        {
            if (isInitial) codeID = NewCodeID();
            else CodeID = NewCodeID();
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null) =>
            IReactiveObjectExtensions.RaisePropertyChanged(this, propertyName);
    }
}
