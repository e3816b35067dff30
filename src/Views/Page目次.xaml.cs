/*
 * Code-behind for a page whose content comes only from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PDF_Filer.Views
{
    /// <summary>
    /// Page目次.xaml の相互作用ロジック
    /// </summary>
    public partial class Page目次 : Page
    {
        public Page目次()
        {
            InitializeComponent();
        }
    }
}
