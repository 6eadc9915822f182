using Avalonia.Controls;
using System.ComponentModel;

namespace SolteLin
{
    public class NotificationBalloonFlyout : Flyout
    {
        protected override void OnOpening(CancelEventArgs args)
        {
            // Piccolo hack per evitare che quando la notifica compare, perda il focus
            Popup.IsLightDismissEnabled = false;
            Popup.TakesFocusFromNativeControl = false;

            base.OnOpening(args);
        }
    }
}
