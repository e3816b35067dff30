/*
 * Main navigation window. It creates the bookshelf and book pages once and keeps them as
 * properties, so their state survives navigating between them. It starts maximized on the
 * bookshelf page. When the window moves, it asks the book page to recalculate its layout and
 * scroll.
 */
using System;
using System.Windows;
using System.Windows.Navigation;

namespace PDF_Filer.Views
{
    /// <summary>
    /// WindowMain.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowMain : NavigationWindow
    {
        //プロパティ

        private const string App_Name = "PDF Bookshelf 1.0.0";

        /// <summary>
        /// Created along with the window, so both pages exist before the constructor navigates.
        /// </summary>
        public Page本棚 My_page本棚 { get; set; } = new Page本棚();
        public Page本 My_page本 { get; set; } = new Page本();

        /// <summary>
        /// Both DPI fields start at 1.
        /// </summary>
        public double G_前回DpiX = 1;    //  DPIプロパティ
        public double G_前回DpiY = 1;

        //コンストラクタ

        public WindowMain()
        {
            InitializeComponent();

            this.WindowState = WindowState.Maximized;
            this.Title = App_Name;
            this.Navigate(My_page本棚);


            //////////// ここからイベントハンドラ /////////////


            // ウィンドウが移動されたときに発生するイベントハンドラ
            // 移動した場合に、画面の再描画が必要であることをPageに伝達する
            this.LocationChanged += ((_, __) =>
            {
                // Background priority defers the recalculation until pending layout and input work
                // has run, so it sees the window's new state.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    //タイトルバーを消したウインドウはサイズが０になる現象の対策
                    //ウインドウの状態を強制的に変更したあとに、再描画を行う
                    this.My_page本.RecalculateLayoutAndScroll();
                }));
            });

        }

        private void NavigationWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

    }
}
