/*
 * Topmost, centered progress dialog for PDF loading; callers drive it by setting the maximum and
 * then the current value.
 */
using System.Windows;

namespace PDF_Filer.Views
{
    /// <summary>
    /// Window進捗.xaml の相互作用ロジック
    /// PDF読み込みの進捗表示ダイアログ
    /// </summary>
    public partial class Window進捗 : Window
    {
        public Window進捗()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.Topmost = true;
        }

        /// <summary>
        /// プログレスバーの値を設定するメソッド
        /// </summary>
        /// <param name="value"></param>
        public void SetProgress(int value)
        {
            // ProgressBar clamps Value to its range, so SetMax should come first; with the default
            // maximum of 100, a value of 250 shows as full.
            Pgb読み込みの進捗.Value = value;
        }

        /// <summary>
        /// プログレスバーの最大値を設定するメソッド
        /// </summary>
        /// <param name="max"></param>
        public void SetMax(int max)
        {
            Pgb読み込みの進捗.Maximum = max;
        }
    }
}
