using BaseLibrary;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// A work of an experiment: the folder of one model (Workfile.sin), its data and results. Its
    /// samples and diffractometers are kept in Properties.xml by code.
    /// </summary>
    public class WorkInfo : WorkInfoBase
    {
        public List<string> RelatedSamplesToXml { get; set; } = new List<string>();
        public List<string> RelatedDiffractometersToXml { get; set; } = new List<string>();

        [XmlIgnore]
        public ObservableCollection<SampleInfo> RelatedSamples { get; } = new ObservableCollection<SampleInfo>();
        [XmlIgnore]
        public ObservableCollection<DiffractometerInfo> RelatedDiffractometers { get; } = new ObservableCollection<DiffractometerInfo>();

        float chi2;
        /// <summary>The χ² of the last run; a change is written to Properties.xml.</summary>
        public float Chi2
        {
            get { return chi2; }
            set
            {
                chi2 = value;
                RaisePropertyChanged(nameof(Chi2));
                WriteProperty();
            }
        }
        /// <summary>The Rwp of the last run; written with the next χ².</summary>
        public float Rwp { get; set; }

        public WorkInfo() { }
        public WorkInfo(IPoolCodeID PoolCodeID) : base(PoolCodeID) { }
        public WorkInfo(bool isCopying, string folder, IPoolCodeID PoolCodeID = null, IFileServices fileServices = null, IFileTXTIO fileTXTIO = null, IWorkStorageService workStorage = null)
            : base(isCopying, folder, PoolCodeID, fileServices, fileTXTIO, workStorage) { }

        public void SetRwp(float rwp)
        {
            Rwp = rwp;
            RaisePropertyChanged(nameof(Rwp));
        }

        public override void SetSamples(ObservableCollection<SampleInfo> samples)
        {
            if (samples == null) throw new ArgumentNullException(nameof(samples));
            RelatedSamples.Clear();
            foreach (SampleInfo sample in samples.Where(x => RelatedSamplesToXml.Contains(x.CodeID)))
                RelatedSamples.Add(sample);
        }

        public override void SetDiffractometers(ObservableCollection<DiffractometerInfo> diffractometers)
        {
            if (diffractometers == null) throw new ArgumentNullException(nameof(diffractometers));
            RelatedDiffractometers.Clear();
            foreach (DiffractometerInfo diffractometer in diffractometers.Where(x => RelatedDiffractometersToXml.Contains(x.CodeID)))
                RelatedDiffractometers.Add(diffractometer);
        }
    }
}
