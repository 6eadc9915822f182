/*
 * Holds an empty internal class and an immutable record of one parameter's identifier, text
 * position, value, derivative and sign data, all set once through the constructor.
 */
namespace Pelrenia.Objects
{
    internal class OptimizerHelp
    {
    }

    public sealed class ParameterImpact
    {
        public ParameterImpact(int indexSinText, int length, string identifier, double value, double derivative, double signAbove, double signBelow, bool sameSign)
        {
            IndexSinText = indexSinText;
            Length = length;
            Identifier = identifier;
            Value = value;
            Derivative = derivative;
            SignAbove = signAbove;
            SignBelow = signBelow;
            SameSign = sameSign;
        }

        public int IndexSinText { get; }
        public int Length { get; }
        public string Identifier { get; }
        public double Value { get; }
        public double Derivative { get; }
        public double SignAbove { get; }
        public double SignBelow { get; }
        public bool SameSign { get; }
        /// <summary>
        /// Magnitude of Derivative; for example, -0.5 gives 0.5.
        /// </summary>
        public double AbsDerivative => System.Math.Abs(Derivative);
    }
}
