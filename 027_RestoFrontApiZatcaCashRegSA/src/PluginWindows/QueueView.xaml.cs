/*
 * Window for the order queue. It has no data context until AddExternalProperties creates the
 * controller.
 */
using System.Windows;

namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    public partial class QueueView : Window
    {
        private QueueController _viewModel;

        public QueueView()
        {
            InitializeComponent();
        }

        public void AddExternalProperties(QueueMvcProperties args)
        {
            _viewModel = new QueueController(args);
            DataContext = _viewModel;

            // The controller holds no window reference, so this handler is how its Exit command
            // closes the window.
            _viewModel.CloseRequest += (sender, e) =>
            {
                Close();
            };
        }
    }
}
