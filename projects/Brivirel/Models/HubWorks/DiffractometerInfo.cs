/*
 * Model objects for library diffractometers and radiations that are stored as files through
 * ObjectToFile. A diffractometer holds its list of radiations only in memory.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Brivirel.Models.HubWorks
{
    /// <summary>A diffractometer of the library, with the radiations it can use.</summary>
    public class DiffractometerInfo : ObjectToFile
    {
        public string Label { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// XmlIgnore keeps the list out of the serialized file. The list is null until
        /// SetRadiations is called.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<RadiationInfo> Radiations { get; private set; }

        public DiffractometerInfo() { }
        public DiffractometerInfo(bool isCopying, string file, IPoolCodeID PoolCodeID) : base(file, PoolCodeID) { }

        /// <summary>
        /// Stores the given collection itself, so later changes made by the caller show through
        /// here.
        /// </summary>
        public void SetRadiations(ObservableCollection<RadiationInfo> radiations) => Radiations = radiations;

        /// <summary>
        /// Lists and combo boxes show the label.
        /// </summary>
        public override string ToString() => Label;
    }

    /// <summary>A radiation of the library.</summary>
    public class RadiationInfo : ObjectToFile
    {
        public string Label { get; set; } = string.Empty;

        public RadiationInfo() { }
        public RadiationInfo(string file, IPoolCodeID PoolCodeID) : base(file, PoolCodeID) { }

        public override string ToString() => Label;
    }
}
