/*
 * Declares one method that builds a ModelGainMap from a simple and a complex ModelPattern under
 * the given options.
 */
namespace Pelrenia.Analysis;

public interface IModelGainLocator
{
    ModelGainMap Locate(ModelPattern simple, ModelPattern complex, ModelGainOptions options);
}
