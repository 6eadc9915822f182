using System.Xml.Serialization;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// An object of the library kept in one XML file of its folder (Samples, Diffractometers,
    /// Radiations), named by its code.
    /// </summary>
    public abstract class ObjectToFile : ObjectCodeID
    {
        string file;

        protected ObjectToFile() { }
        /// <summary>Takes the properties the file holds; an unreadable file leaves them unset.</summary>
        protected ObjectToFile(string file, IPoolCodeID PoolCodeID) : base(PoolCodeID)
        {
            this.file = file;
            codeID = Path.GetFileNameWithoutExtension(file);
            try
            {
                using var stream = File.OpenRead(file);
                object read = new XmlSerializer(GetType()).Deserialize(stream);
                foreach (var property in GetType().GetProperties())
                    if (property.CanWrite && property.GetSetMethod() is not null && !Attribute.IsDefined(property, typeof(XmlIgnoreAttribute)))
                        property.SetValue(this, property.GetValue(read));
            }
            catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException)
            {
            }
            this.PoolCodeID.AddWithoutVerificationID(this);
        }

        public override string GetFolder() => Path.GetDirectoryName(file);
    }

    /// <summary>A sample of the library that works name in their Properties.xml.</summary>
    public class SampleInfo : ObjectToFile
    {
        public string Label { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public SampleInfo() { }
        public SampleInfo(string file, IPoolCodeID PoolCodeID) : base(file, PoolCodeID) { }

        public override string ToString() => Label;
    }
}
