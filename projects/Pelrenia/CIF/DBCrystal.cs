using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Represents a crystal entry in the CIF database.
    /// </summary>
    public class DBCrystal
    {
        /// <summary>
        /// Cached temperature from the source CIF. Null is a valid cached result, so a separate
        /// flag records whether a read has been done.
        /// </summary>
        private double? measurementTemperature;
        /// <summary>
        /// Set once a read or an explicit assignment has happened. After that the getter never goes
        /// back to the CIF file, even when the cached value is null.
        /// </summary>
        private bool measurementTemperatureRead;

        /// <summary>
        /// Gets or sets the database dictionary identifier. Not persisted in the database.
        /// </summary>
        [NotMapped]
        public int IDDictionary { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the crystal entry.
        /// </summary>
        public int DBCrystalId { get; set; }

        /// <summary>
        /// Gets or sets the name of the source database.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets the database code (e.g. the AMCSD accession code or file stem of the source CIF).
        /// </summary>
        public string DataBaseCode { get; set; }

        /// <summary>
        /// Gets or sets the literature reference associated with the crystal entry.
        /// </summary>
        public DBReference Reference { get; set; }

        /// <summary>
        /// Gets or sets the crystallographic data block for this crystal.
        /// </summary>
        public DBCrystallographic DBCrystallographic { get; set; }

        /// <summary>
        /// Gets or sets the list of chemical elements present in the crystal.
        /// </summary>
        public List<DBElement> DBElements { get; set; } = new List<DBElement>();

        /// <summary>
        /// Gets or sets the list of reflections associated with the crystal.
        /// </summary>
        public List<DBReflection> DBReflections { get; set; } = new List<DBReflection>();

        /// <summary>
        /// Gets or sets the mineral name, if available.
        /// </summary>
        public string MineralName { get; set; }

        /// <summary>
        /// Gets or sets the chemical name, if available.
        /// </summary>
        public string ChemicalName { get; set; }

        /// <summary>
        /// Gets or sets the chemical formula, if available.
        /// </summary>
        public string ChemicalFormula { get; set; }

        /// <summary>
        /// Gets or sets the maximum squared structure factor (F²) used to scale reflection intensities.
        /// </summary>
        public double F2Max { get; set; }

        /// <summary>
        /// Gets or sets the path or identifier of the original CIF file.
        /// </summary>
        public string CIFFile { get; set; }

        /// <summary>
        /// Gets or sets an optional observation or comment associated with the crystal.
        /// </summary>
        public string Observation { get; set; }

        /// <summary>
        /// Gets or sets the measurement temperature (Kelvin). Not persisted in the database;
        /// read from the source CIF on first access unless set explicitly.
        /// </summary>
        [NotMapped]
        public double? MeasurementTemperatureK
        {
            get
            {
                // Read lazily, at most once per instance, so listing crystals does not open every
                // CIF file.
                if (!measurementTemperatureRead)
                {
                    // Whatever this returns, including null when no temperature is found, is
                    // cached as the final answer.
                    measurementTemperature = CifMethods.ReadMeasurementTemperature(CIFFile);
                    // Set after the read, so if the read throws, the next access tries again.
                    measurementTemperatureRead = true;
                }
                return measurementTemperature;
            }
            set
            {
                // An explicit value takes priority and stops any later file read, even when the
                // value is null.
                measurementTemperature = value;
                measurementTemperatureRead = true;
            }
        }

        /// <summary>
        /// Gets or sets the date on which the crystal entry was first included in the database.
        /// </summary>
        public DateOnly DBIncluded { get; set; }

        /// <summary>
        /// Gets or sets the date on which the crystal entry was last updated.
        /// </summary>
        public DateOnly DBUpdated { get; set; }
    }
}
