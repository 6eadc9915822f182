/*
 * Empty abstract base record that source kinds such as TubeSource derive from.
 */
namespace Pelrenia.Diffractometer;

public abstract record SourceBase;
