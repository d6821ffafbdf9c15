using System.Windows;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// The program's message box, shown over its owner window.
    /// </summary>
    public static class CustomMsgBox
    {
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(owner, text, caption, button, image);
        }
    }
}
