/*
 * Marked with RunInstaller so install tools run it; its constructor adds the designer-built
 * service installers.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace AlvaDexService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
