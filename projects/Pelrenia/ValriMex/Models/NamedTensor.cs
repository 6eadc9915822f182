using System;

namespace ValriMex.Models
{
    /// <summary>Describe a tensor by shape and data (float32, C-ordered)</summary>
    public sealed class NamedTensor
    {
        /// <summary>
        /// The element count of Data should equal the product of Shape; the last dimension varies
        /// fastest.
        /// </summary>
        public long[] Shape { set; get; } = Array.Empty<long>();
        public float[] Data { set; get; } = Array.Empty<float>();
    }
}
