using System.Reflection;
using System.Windows;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// The About box: the program's name and version.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            textVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
