/*
 * Lists the four possible results of an inscription write attempt.
 */
namespace Brivirel.ViewModels.Pelrenia;

public enum InscriptionWriteOutcome
{
  Written,
  Failed,
  Busy,
  Conflict
}
