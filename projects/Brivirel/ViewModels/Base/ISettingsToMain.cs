/*
 * Declares an interface with three operations: setting opacity, applying background transparency,
 * dark mode and accent colors, and an awaitable tutorial-folder check.
 */
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Base
{
   public interface ISettingsToMain
   {
      void ChangeOppacity(double transparency);

      void ChangeBackground(bool isTransparent, bool isAllTransparent, bool isDark, double transparency, byte[] accentColor, byte[] AccentColorLight2, byte[] accentColorDark2);

      /// <summary>
      /// Returns a Task, so callers can await the check before continuing.
      /// </summary>
      Task TutorialFolderVerify(bool rewrite);
   }
}
