using System.Windows;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// The note shown while a transfer to or from the projector runs.
    /// </summary>
    public partial class SendingMsg : Window
    {
        public SendingMsg()
        {
            InitializeComponent();
        }
    }
}
