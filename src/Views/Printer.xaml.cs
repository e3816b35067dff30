/*
 * Print-settings dialog that uses its Tag both for input and for output. The caller may set Tag to
 * a Printer項目 before showing it to prefill the boxes. Print replaces Tag with the entered values,
 * and Cancel sets it to null; the caller reads Tag once the window has closed. Closing by other
 * means leaves Tag as the caller set it.
 */
using PDF_Filer.Models;
using System.Windows;

namespace PDF_Filer.Views
{
    /// <summary>
    /// Printer.xaml の相互作用ロジック
    /// </summary>
    public partial class Printer : Window
    {
        public Printer()
        {
            InitializeComponent();
            //タイトルバーを消したウインドウはサイズが０になる現象の対策
            //正常な領域サイズを取得するために、一旦ウインドウの状態を強制的に変更する
            this.WindowState = WindowState.Normal;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
        }

        //印刷ボタンが押された時
        private void Btn印刷_Click(object sender, RoutedEventArgs e)
        {
            Printer項目 f = new Printer項目
            {
                タイトル = Txbタイトル.Text,
                開始頁 = Txb印刷開始頁.Text,
                終了頁 = Txb印刷終了頁.Text
            };
            // The Tag must be set before Close, because the caller reads it after the window
            // closes.
            this.Tag = f;
            this.Close();
        }

        //ウインドウが表示されたら実行
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs after the caller has set Tag, so the prefill is read here rather than in
            // the constructor.
            Printer項目 f = this.Tag as Printer項目;
            if (f != null)
            {
                this.Txbタイトル.Text = f.タイトル;
                this.Txb印刷開始頁.Text = f.開始頁;
                this.Txb印刷終了頁.Text = f.終了頁;
            }
        }

        private void Btnキャンセル_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }
    }
}
