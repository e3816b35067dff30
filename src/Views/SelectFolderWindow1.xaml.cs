/*
 * Folder picker built on a tree rooted at "PDF記事のまとめ" on the desktop. The constructor reads the
 * whole tree once through recursive AddSubDirectories, so the view does not change until the
 * window is opened again. The current folder starts as the root and follows the tree selection.
 * Choosing a folder returns it through Application.Current.Properties["選択フォルダー"]. The create and
 * delete buttons both work on the current folder and then close the window, so the caller must
 * reopen it to see the changed tree.
 */
using PDF_Filer.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FS = Microsoft.VisualBasic.FileIO.FileSystem;

namespace PDF_Filer.Views
{
    /// <summary>
    /// SelectFolderWindow1.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectFolderWindow1 : Window
    {
        private string AppName = "PDF FILER";
        private ObservableCollection<Dto> _dtos = new ObservableCollection<Dto>();
        /// <summary>
        /// Stays the root path until the user picks a node, so the buttons work even without a
        /// selection.
        /// </summary>
        private string 選択されたフォルダー = string.Empty;

        public SelectFolderWindow1()
        {
            InitializeComponent();

            string MyPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\PDF記事のまとめ";

            選択されたフォルダー = MyPath;

            // The root folder is created if it does not exist, so GetDirectories can read it. Only
            // UnauthorizedAccessException is caught, and only below the root.
            Directory.CreateDirectory(MyPath);
            DirectoryInfo parentDirectory = new DirectoryInfo(MyPath);
            Dto parentDto = new Dto(parentDirectory.Name, parentDirectory.FullName);
            _dtos.Add(parentDto);

            AddSubDirectories(parentDto, parentDirectory);

            CTreeView.ItemsSource = _dtos;
        }

        /// <summary>
        /// Depth-first: each child node is attached before its own subtree is read, so a folder
        /// that cannot be read still appears, just with no children.
        /// </summary>
        private void AddSubDirectories(Dto parentDto, DirectoryInfo parentDirectory)
        {
            foreach (DirectoryInfo directory in parentDirectory.GetDirectories())
            {
                Dto childDto = new Dto(directory.Name, directory.FullName);

                parentDto.Dtos.Add(childDto);
                try
                {
                    AddSubDirectories(childDto, directory);
                }
                catch (UnauthorizedAccessException)
                {
                    // フォルダへのアクセスがブロックされている場合は、
                    // そのサブフォルダは追加しないで、次へ行く（何もしない）
                }
            }
        }

        private void CTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Dto d = (Dto)CTreeView.SelectedItem;
            // Each node stores its full path, so the choice needs no path building.
            選択されたフォルダー = d.Path;
        }

        private void BtnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            // The caller reads this application-wide key after the window closes; it stays set
            // until something overwrites it.
            Application.Current.Properties["選択フォルダー"] = 選択されたフォルダー;
            this.Close();
        }

        private void MakeNewFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string 新規フォルダ名 = Microsoft.VisualBasic.Interaction.InputBox("新規フォルダ名を入力してください", "フォルダ名入力", "");   // 新規フォルダ名の入力ボックス
            // InputBox also returns an empty string on Cancel, so cancelling and an empty name
            // both end here.
            if (新規フォルダ名 == "")
            {
                return;
            }
            try
            {
                // The VisualBasic CreateDirectory also creates missing parents and raises no error
                // if the folder already exists; the name is added under the current folder.
                FS.CreateDirectory(選択されたフォルダー + "\\" + 新規フォルダ名);
            }
            catch (Exception ex)
            {
                MessageBox.Show("フォルダを作成できませんでした。\n" + ex.Message, AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            this.Close();
        }

        private void DeleteFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("本当にゴミ箱に移動しますか？", AppName, MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only an explicit No cancels the delete.
            if (result == MessageBoxResult.No)
            {
                return; // 削除しない
            }
            // The folder goes to the recycle bin rather than being deleted outright. AllDialogs
            // shows the shell's own progress and error dialogs; cancelling in them does nothing.
            FS.DeleteDirectory(選択されたフォルダー, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
            this.Close();
        }
    }
}
