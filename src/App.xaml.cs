/*
 * Runs the one-time import of the old database before the base startup opens the first window, so
 * every page sees the imported data.
 */
using PDF_Filer.Models;
using System.Windows;

namespace PDF_Filer
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 旧データベースの取り込みは、StartupUriのWindowMainが開く前に行う
        /// (Page本棚のコンストラクターがCreateDBを呼ぶより先でなければならない)
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            DB操作.ImportOldData();
            base.OnStartup(e);
        }
    }
}
