/*
 * Kind of radiation source: a tube or a synchrotron.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public enum SourceKind
{
    Tube,
    Synchrotron,
}
