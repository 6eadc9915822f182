/*
 * Checks the residual forward pass of Dncnn1dNetwork on hand-set weights, and that weights without
 * convolution layers are refused.
 */
using ValriMex.Models;

namespace Brivirel.Tests.Foundation;

public class DenoiseNetworkTests
{
    /// <summary>
    /// The weights are laid out as out × in × 3. Only index 1 of each 3-tap kernel (the centre) is
    /// set, and the bias is zero, so each layer scales its input.
    /// </summary>
    private static ConvLayerWeights Conv(int inChannels, int outChannels, float centre) => new()
    {
        InChannels = inChannels, OutChannels = outChannels, Kernel = 3, Bias = new float[outChannels],
        Weight = Enumerable.Range(0, outChannels * inChannels * 3).Select(i => i % 3 == 1 ? centre : 0f).ToArray(),
    };

    [Fact]
    public void ResidualForwardPassSubtractsThePredictedNoise()
    {
        // Three layers, width 1, identity-like centre taps: the model predicts 0.5 * relu(input),
        // so the residual output is input - 0.5 * relu(input).
        var weights = new Dncnn1dWeights
        {
            Depth = 3, Width = 1, UseBatchNorm = false, Residual = true,
            Convs = [Conv(1, 1, 1f), Conv(1, 1, 1f), Conv(1, 1, 0.5f)],
        };
        float[] input = [1f, -2f, 4f, 0f];

        float[] output = new Dncnn1dNetwork(weights).Forward(input);

        // For input 4 the predicted noise is 2, leaving 2. For -2 the ReLU gives no noise, so -2
        // passes through unchanged.
        Assert.Equal([0.5f, -2f, 2f, 0f], output);
        // Declaring Depth 3 without any Convs is rejected with InvalidDataException when the
        // network is built.
        Assert.Throws<InvalidDataException>(() => new Dncnn1dNetwork(new Dncnn1dWeights { Depth = 3, Width = 1, UseBatchNorm = false }));
    }
}
