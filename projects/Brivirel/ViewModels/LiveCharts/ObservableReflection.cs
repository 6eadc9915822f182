/*
 * Holds one chart entry with nullable X and Y, an integer array and a phase label. Every setter
 * raises PropertyChanged. Each notification also rebuilds Coordinate from the backing fields, so
 * Coordinate is Empty while either value is null. ToObservablePoint copies the position into a
 * plain point.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using BaseLibrary.Numbers;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;

namespace Brivirel.ViewModels.LiveCharts
{
    public class ObservableReflection : IChartEntity, INotifyPropertyChanged
    {
        [JsonIgnore]
        public Coordinate Coordinate { get; set; } = Coordinate.Empty;

        /// <summary>
        /// The constructor assigns through the properties, so Coordinate is recomputed here. After
        /// X is set, Y is still null and Coordinate stays Empty until Y is assigned.
        /// </summary>
        public ObservableReflection(double? x, double? y, int[] miller, string phaseLabel)
        {
            X = x;
            Y = y;
            Miller = miller;
            PhaseLabel = phaseLabel;
        }

        public static readonly string ReflectionPointPath = "M10,2 V-10";

        private double? _x;
        private double? _y;
        private int[] _miller;
        private string _phaseLabel;

        public double? X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
                OnPropertyChanged(nameof(X));
            }
        }

        public double? Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
                OnPropertyChanged(nameof(Y));
            }
        }

        public int[] Miller
        {
            get
            {
                return _miller;
            }
            set
            {
                _miller = value;
                OnPropertyChanged(nameof(Miller));
            }
        }

        public string PhaseLabel
        {
            get
            {
                return _phaseLabel;
            }
            set
            {
                _phaseLabel = value;
                OnPropertyChanged(nameof(PhaseLabel));
            }
        }

        [JsonIgnore]
        public ChartEntityMetaData MetaData { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // This runs on every property change, including Miller and PhaseLabel, so it uses the
            // current fields. For example, X=2 with Y=null gives Empty, and then setting Y=5 gives
            // (2,5).
            Coordinate = (_x == null || _y == null) ? Coordinate.Empty : new Coordinate((double)_x, (double)_y);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservablePoint ToObservablePoint()
        {
            // A null X or Y becomes NaN rather than zero, so a missing value is not read as the
            // origin.
            return new ObservablePoint(X ?? double.NaN, Y ?? double.NaN);
        }
    }
}
