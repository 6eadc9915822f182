using System.Text.Json.Serialization;
using ValriMex.Models;

namespace ValriMex.GR2R.Network;

[JsonSerializable(typeof(Dncnn1dWeights))]
internal sealed partial class Gr2rJsonContext : JsonSerializerContext
{
}
