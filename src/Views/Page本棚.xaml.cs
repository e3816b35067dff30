/*
 * A WPF page that lists PDF files from a working folder and lets the user search, mark favourites,
 * attach a URL, rename, move, delete and open them. The list is the collection MyItems, bound to
 * 文章ListBox. The search and refresh handlers clear and refill it from disk, then set each item's
 * heart icon from the database. Heart flags and URLs live in SQLite tables MY_HEART and MY_URL in
 * PDF_Filer.db, keyed by a file's absolute path, so rename and move must re-key those rows to the
 * new path. The folder being shown is shared through Application.Current.Properties["選択フォルダー"],
 * which is read back after the folder dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using System.IO;
using System.Collections.ObjectModel;
using PDF_Filer.Models;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic;
using Dapper;
using Microsoft.Data.Sqlite;
using System.Linq;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Printing;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.RightsManagement;

namespace PDF_Filer.Views
{
    /// <summary>
    /// Page本棚.xaml の相互作用ロジック
    /// </summary>
    public partial class Page本棚 : Page
    {
	    /// <summary>
	    /// Items shown by 文章ListBox. As an ObservableCollection, each Add, Remove and Clear made by
	    /// the handlers below shows up in the list without rebinding.
	    /// </summary>
	    ObservableCollection<MyItem> MyItems = new ObservableCollection<MyItem>();
	    private readonly string AppName = "PDF FILER";
	    /// <summary>
	    /// Folder holding PDF_Filer.db. Every handler builds its own connection string from it and
	    /// opens and closes a connection per call.
	    /// </summary>
	    private static readonly string WORK_AREA_DB = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalbeDex\PDF_FILER";
	    /// <summary>
	    /// Default folder for listing. It is also the fixed root that HeartsButton_Click and
	    /// SearchAll scan, whatever folder is currently selected.
	    /// </summary>
	    private readonly string BaseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\PDF記事のまとめ";
	    /// <summary>
	    /// Path.GetFullPath resolves these relative icon paths against the process's current
	    /// directory when the page is constructed.
	    /// </summary>
	    private readonly string APath_MyHeart = Path.GetFullPath("Images/red_heart.ico");
	    private readonly string APath_MyHeart_Blank = Path.GetFullPath("Images/blank_heart.ico");
		public Page本棚()
        {
            InitializeComponent();
            DataContext = this;
            // Must be set before SearchButton_Click below, because ReloadButton_Click reads this
            // property to know which folder to list.
            Application.Current.Properties["選択フォルダー"] = BaseDirectory;
			// Both folders must exist first: Directory.GetFiles throws on a missing folder, and
			// SQLite cannot create PDF_Filer.db inside a missing directory.
			Directory.CreateDirectory(BaseDirectory);
		    Directory.CreateDirectory(WORK_AREA_DB);
		    // Bound before the first search fills MyItems, so the initial list appears.
		    文章ListBox.ItemsSource = MyItems;
		    // Runs before the DB操作 setup calls. This works because ハートがあるか creates MY_HEART itself
		    // if it is missing.
		    SearchButton_Click(null, null);
		    DB操作.CreateDB();
		    DB操作.CreateDatabase();
		    DB操作.CreateDatabaseBookmark();
	    }

		/// <summary>
		/// Re-keys a file's URL and heart rows from oldAPath to newAPath by deleting the old row
		/// and writing a new one. The MY_HEART table is not created here and must already exist.
		/// </summary>
		private void DB_URL情報の移動(string oldAPath, string newAPath, string infoURL, bool heart)
	    {
		    // Each step below is a separate statement with no transaction. The old rows are
		    // deleted before the new ones are written, so passing the same path for both ends with
		    // the new values in place.
		    using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
		    {
			    connection.Open();

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"CREATE TABLE IF NOT EXISTS [MY_URL](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [TextURL] TEXT
                                );";
				    command.ExecuteNonQuery();
			    }


			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"DELETE FROM [MY_URL] WHERE [TextAPath] = ($oldAPath)";

				    command.Parameters.Add("$oldAPath", SqliteType.Text);
				    command.Parameters[0].Value = oldAPath;

				    command.ExecuteNonQuery();
			    }

			    using (var command = connection.CreateCommand())
			    {
				    // REPLACE rather than INSERT, so an existing row for the destination path is
				    // overwritten. This can happen after MoveFile overwrites a file that already
				    // sat there. The URL row is written even when infoURL is empty.
				    command.CommandText =
					    @"REPLACE INTO [MY_URL]([TextAPath],[TextURL]) VALUES (($target),($text))";

				    command.Parameters.Add("$target", SqliteType.Text);
				    command.Parameters[0].Value = newAPath;
				    command.Parameters.Add("$text", SqliteType.Text);
				    command.Parameters[1].Value = infoURL;

				    command.ExecuteNonQuery();
			    }

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"DELETE FROM [MY_HEART] WHERE [TextAPath] = ($oldAPath)";

				    command.Parameters.Add("$oldAPath", SqliteType.Text);
				    command.Parameters[0].Value = oldAPath;

				    command.ExecuteNonQuery();
			    }

		    using (var command = connection.CreateCommand())
		    {
			    command.CommandText =
				    @"REPLACE INTO [MY_HEART]([TextAPath],[BoolHEART]) VALUES (($target),($bool))";

			    command.Parameters.Add("$target", SqliteType.Text);
			    command.Parameters[0].Value = newAPath;
			    command.Parameters.Add("$bool", SqliteType.Integer);
			    // Stored as 1 or 0 because ハートがあるか reads the column back with int.Parse.
			    command.Parameters[1].Value = heart == true ? 1 : 0;

			    command.ExecuteNonQuery();
			    }
		    }
	    }

	    /// <summary>
	    /// Re-keys a file's MY_URL and MY_HEART rows from oldAPath to newAPath after a rename,
	    /// using the same delete-then-REPLACE steps as DB_URL情報の移動. It creates MY_URL if needed,
	    /// but expects MY_HEART to exist already.
	    /// </summary>
	    private void DB_登録パスの移動(string oldAPath, string newAPath, string infoURL, bool heart)
	    {
		    using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
		    {
			    connection.Open();

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"CREATE TABLE IF NOT EXISTS [MY_URL](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [TextURL] TEXT
                                );";
				    command.ExecuteNonQuery();
			    }


			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"DELETE FROM [MY_URL] WHERE [TextAPath] = ($oldAPath)";

				    command.Parameters.Add("$oldAPath", SqliteType.Text);
				    command.Parameters[0].Value = oldAPath;

				    command.ExecuteNonQuery();
			    }

			    using (var command = connection.CreateCommand())
			    {
				    // newAPath must be the exact string later used as MyItemAPath, otherwise later
				    // lookups by path miss this row.
				    command.CommandText =
					    @"REPLACE INTO [MY_URL]([TextAPath],[TextURL]) VALUES (($newAPath),($infoURL))";

				    command.Parameters.Add("$newAPath", SqliteType.Text);
				    command.Parameters[0].Value = newAPath;
				    command.Parameters.Add("$infoURL", SqliteType.Text);
				    command.Parameters[1].Value = infoURL;

				    command.ExecuteNonQuery();
			    }

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"DELETE FROM [MY_HEART] WHERE [TextAPath] = ($oldAPath)";

				    command.Parameters.Add("$oldAPath", SqliteType.Text);
				    command.Parameters[0].Value = oldAPath;

				    command.ExecuteNonQuery();
			    }

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"REPLACE INTO [MY_HEART]([TextAPath],[BoolHEART]) VALUES (($target),($bool))";

				    command.Parameters.Add("$target", SqliteType.Text);
				    command.Parameters[0].Value = newAPath;
				    command.Parameters.Add("$bool", SqliteType.Integer);
				    command.Parameters[1].Value = heart == true ? 1 : 0;

				    command.ExecuteNonQuery();
			    }
		    }
	    }

	    private void ハートを付けるMenuItem_Click(object sender, RoutedEventArgs e)
	    {
		    // SelectedIndex is -1 when nothing is selected, so there is no item to mark.
		    if (文章ListBox.SelectedIndex == -1) return;
		    MyItem item;
		    using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
		    {
			    connection.Open();

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"CREATE TABLE IF NOT EXISTS [MY_HEART](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [BoolHEART] BOOL
                                );";
				    command.ExecuteNonQuery();
			    }


			    using (var command = connection.CreateCommand())
			    {
				    item = (MyItem)文章ListBox.SelectedItem;
				    // REPLACE inserts a row the first time a file is marked and overwrites the
				    // flag after that.
				    command.CommandText =
					    @"REPLACE INTO [MY_HEART]([TextAPath],[BoolHEART]) VALUES (($target),($bool))";

				    command.Parameters.Add("$target", SqliteType.Text);
				    command.Parameters[0].Value = item.MyItemAPath;
				    command.Parameters.Add("$bool", SqliteType.Integer);
				    command.Parameters[1].Value = 1;

				    command.ExecuteNonQuery();
			    }
		    }

		    // Finds the same object by reference and sets its icon path, so the list changes
		    // without a rescan.
		    foreach (var myItem in MyItems)
		    {
			    if (myItem == item)
			    {
				    myItem.MyItemHeart = APath_MyHeart;
				}
		    }

	    }

	    /// <summary>
	    /// Writes 0 instead of deleting the row. ハートがあるか treats 0 and a missing row the same way,
	    /// so either one shows the blank heart.
	    /// </summary>
	    private void ハートをはずすMenuItem_Click(object sender, RoutedEventArgs e)
	    {
		    if (文章ListBox.SelectedIndex == -1) return;
		    MyItem item;
		    using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
		    {
			    connection.Open();

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"CREATE TABLE IF NOT EXISTS [MY_HEART](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [BoolHEART] BOOL
                                );";
				    command.ExecuteNonQuery();
			    }


			    using (var command = connection.CreateCommand())
			    {
					item = (MyItem)文章ListBox.SelectedItem;
				    command.CommandText =
					    @"REPLACE INTO [MY_HEART]([TextAPath],[BoolHEART]) VALUES (($target),($bool))";

				    command.Parameters.Add("$target", SqliteType.Text);
				    command.Parameters[0].Value = item.MyItemAPath;
				    command.Parameters.Add("$bool", SqliteType.Integer);
				    command.Parameters[1].Value = 0;

				    command.ExecuteNonQuery();
			    }
		    }

		    foreach (var myItem in MyItems)
		    {
			    if (myItem == item)
			    {
				    myItem.MyItemHeart = APath_MyHeart_Blank;
			    }
		    }

	    }

	    /// <summary>
	    /// Returns the stored URL for a path, or "" when there is no row. MY_URL is not created
	    /// here, so it must already exist. Because TextAPath is the primary key, the loop reads at
	    /// most one row.
	    /// </summary>
	    private string GetURL情報(string APath)
	    {
			var latestURL = "";
		    using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
		    {
			    connection.Open();

			    using (var command = connection.CreateCommand())
			    {
				    command.CommandText =
					    @"SELECT * FROM [MY_URL] WHERE [TextAPath] = ($text)";

				    command.Parameters.Add("$text", SqliteType.Text);
				    command.Parameters[0].Value = APath;

				    var reader = command.ExecuteReader();
				    while (reader.Read())
				    {
						latestURL = reader["TextURL"].ToString();
				    }
				}
		    }

		    return (latestURL);
	    }

	    private void 名前を変えるMenuItem_Click(object sender, RoutedEventArgs e)
	    {
		    if (文章ListBox.SelectedIndex == -1) return;
		    MyItem item = (MyItem)文章ListBox.SelectedItem;
		    var oldAPath = item.MyItemAPath;
		    // Heart and URL are read here, while the rows are still keyed by the old path. After
		    // the rename they would no longer be found.
		    var heart = ハートがあるか(oldAPath);
			var oldTitle = item.MyItemTitle;
	        // Interaction.InputBox returns "" both for Cancel and for an empty entry, so the check
	        // below aborts in both cases.
	        var newTitle = Interaction.InputBox("新しい名前を入力してください", "新しい名前入力", oldTitle);
            if (newTitle == "")
            {
                return;
            }

            if (MessageBox.Show("本当に変更しますか？", AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            var URL情報 = GetURL情報(oldAPath);
		    item.MyItemURL = URL情報;

			var extension = Path.GetExtension(oldAPath);

		    try
		    {
			    // RenameFile takes only the new file name, not a path. The old extension is
			    // appended so the type stays the same. For example, C:\A\old.pdf with newTitle
			    // "new" becomes C:\A\new.pdf.
			    Microsoft.VisualBasic.FileIO.FileSystem.RenameFile(oldAPath, newTitle + extension);
			    // Runs only if the rename succeeded. The path is built the same way as newAPath
			    // below, so the database keys match the item's new path.
			    DB_登録パスの移動(oldAPath, Directory.GetParent(oldAPath)?.ToString() + $@"\{newTitle}" + extension, URL情報, heart);

		    }
		    catch (Exception ex)
		    {
			    MessageBox.Show("名前の変更に失敗しました。\n" + ex.Message, AppName, MessageBoxButton.OK, MessageBoxImage.Error);
			    return;
		    }


		    // item.MyItemAPath still holds the old path at this point, so its directory and
		    // extension are those of the original file.
		    var newAPath = Path.GetDirectoryName(item.MyItemAPath) + @"\" + newTitle + Path.GetExtension(item.MyItemAPath);

			foreach (var myItem in MyItems)
			{
				// The selected item is itself in MyItems, so its path and title are updated in
				// place without rescanning the folder.
				if (myItem.MyItemAPath == item.MyItemAPath)
				{
					item.MyItemAPath = newAPath;
					item.MyItemTitle = newTitle;
				}
			}
	    }

        private void 別のフォルダに移動MenuItem_Click(object sender, RoutedEventArgs e)
        {
	        if (文章ListBox.SelectedIndex == -1) return;
			// Read before the dialog opens. The URL and heart rows are keyed by this path, which
			// MoveFile is about to change.
			var oldAPath = (MyItems[文章ListBox.SelectedIndex]).MyItemAPath;
			var heart = ハートがあるか(oldAPath);
			SelectFolderWindow1 selectFolderWindow = new SelectFolderWindow1();
            selectFolderWindow.ShowDialog();
            // Whatever folder the dialog leaves in this property becomes the destination. It is
            // also the folder the final refresh lists.
            string folderName = Application.Current.Properties["選択フォルダー"].ToString();

            if (MessageBox.Show("本当に移動しますか？", AppName, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
            {
                return;
            }

			MyItem item = (MyItem)文章ListBox.SelectedItem;
            // The destination keeps the original file name. For example, folder D:\X and file
            // C:\A\a.pdf give D:\X\a.pdf.
            folderName = folderName + $"\\" + System.IO.Path.GetFileName(item.MyItemAPath);
            // Closing the dialog without choosing, or choosing the file's own folder, leaves
            // nothing to move.
            if (string.Equals(folderName, oldAPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
	        var URL情報 = GetURL情報(oldAPath);
	        

			(MyItems[文章ListBox.SelectedIndex]).MyItemURL = URL情報;

			// The true argument overwrites an existing file of the same name in the destination.
			// The source path here is still oldAPath, because the item has not been changed.
			Microsoft.VisualBasic.FileIO.FileSystem.MoveFile((MyItems[文章ListBox.SelectedIndex]).MyItemAPath, folderName, true);
		    // Re-keys the URL and heart rows to the destination path. It runs after the move so
		    // that a failed move throws before the database is touched.
		    DB_URL情報の移動((MyItems[文章ListBox.SelectedIndex]).MyItemAPath, folderName, URL情報, heart);

			// Rebuilds the list from the folder now held in 選択フォルダー and re-reads every heart.
			SearchButton_Click(null, null);
        }

        private void ごみ箱に移動MenuItem_Click(object sender, RoutedEventArgs e)
        {
	        if (文章ListBox.SelectedIndex == -1) return;
	        if (MessageBox.Show("本当にゴミ箱に移動しますか？", AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
	        {
		        return;
	        }

			MyItem item = (MyItem)文章ListBox.SelectedItem;
	        // Sends the file to the Recycle Bin and shows dialogs only on errors. With
	        // UICancelOption.DoNothing, cancelling does not throw. The MY_URL and MY_HEART rows
	        // for the path are not deleted, so a file restored to the same path keeps its heart
	        // and URL.
	        Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile((MyItems[文章ListBox.SelectedIndex]).MyItemAPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.DoNothing);
	        // Removes the item at once. The rescan below then rebuilds the list from disk.
	        MyItems.Remove(item);
			SearchButton_Click(null, null);
        }

        private void URLを設定するMenuItem_Click(object sender, RoutedEventArgs e)
        {
	        if (文章ListBox.SelectedIndex == -1) return;

			MyItem item;
            using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
            {
	            connection.Open();

	            using (var command = connection.CreateCommand())
	            {
		            command.CommandText =
			            @"CREATE TABLE IF NOT EXISTS [MY_URL](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [TextURL] TEXT
                                );";
		            command.ExecuteNonQuery();
	            }

	            // Stays "" when the file has no URL row. That empty value then decides the
	            // branches below.
	            var latestURL = "";
				using (var command = connection.CreateCommand())
	            {
		            item = (MyItem)文章ListBox.SelectedItem;
		            command.CommandText =
			            @"SELECT * FROM [MY_URL] WHERE [TextAPath] = ($text)";

		            command.Parameters.Add("$text", SqliteType.Text);
		            command.Parameters[0].Value = item.MyItemAPath;

		            var reader = command.ExecuteReader();
		            while (reader.Read())
		            {
					    latestURL = reader["TextURL"].ToString();
		            }

	            }

	            // The current URL is offered as the default text, so accepting the box unchanged
	            // rewrites the same value.
	            var textURL = Interaction.InputBox("URLを入力してください","URL入力",latestURL);
	            if (textURL == "")
	            {
					// Empty input with an existing URL asks before deleting. Answering No keeps
					// the old URL and falls through to rewrite it. Empty input with no URL deletes
					// a row that is not there and returns.
					if (latestURL != "")
					{
						if (MessageBox.Show("URLを削除しますか？", AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							item = (MyItem)文章ListBox.SelectedItem;

							using (var command = connection.CreateCommand())
							{
								command.CommandText =
									@"DELETE FROM [MY_URL] WHERE [TextAPath] = $target";

								command.Parameters.Add("$target", SqliteType.Text);
								command.Parameters[0].Value = item.MyItemAPath;

								command.ExecuteNonQuery();
							}

							return;
						}
						else
						{
							// Falls through to the REPLACE below, which writes latestURL back
							// unchanged.
							textURL = latestURL;
						}
					}
					else
					{
						item = (MyItem)文章ListBox.SelectedItem;

						using (var command = connection.CreateCommand())
						{
							command.CommandText =
								@"DELETE FROM [MY_URL] WHERE [TextAPath] = $target";

							command.Parameters.Add("$target", SqliteType.Text);
							command.Parameters[0].Value = item.MyItemAPath;

							command.ExecuteNonQuery();
						}

						return;
					}

				}

				// Reached only with non-empty text, either typed or restored from latestURL.
				// REPLACE inserts a new row or overwrites the existing one.
				using (var command = connection.CreateCommand())
	            {
		            item = (MyItem)文章ListBox.SelectedItem;
		            command.CommandText =
			            @"REPLACE INTO [MY_URL]([TextAPath],[TextURL]) VALUES (($target),($text))";

		            command.Parameters.Add("$target", SqliteType.Text);
		            command.Parameters[0].Value = item.MyItemAPath;
		            command.Parameters.Add("$text", SqliteType.Text);
		            command.Parameters[1].Value = textURL;

		            command.ExecuteNonQuery();
	            }
            }
        }

        private void URLに飛ぶMenuItem_Click(object sender, RoutedEventArgs e)
		{
	        if (文章ListBox.SelectedIndex == -1) return;
            MyItem item;
            using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
            {
	            connection.Open();

	            using (var command = connection.CreateCommand())
	            {
		            command.CommandText =
			            @"CREATE TABLE IF NOT EXISTS [MY_URL](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [TextURL] TEXT
                                );";
		            command.ExecuteNonQuery();
	            }

	            var latestURL = "";
				using (var command = connection.CreateCommand())
	            {
		            item = (MyItem)文章ListBox.SelectedItem;
		            command.CommandText =
			            @"SELECT * FROM [MY_URL] WHERE [TextAPath] = ($text)";

		            command.Parameters.Add("$text", SqliteType.Text);
		            command.Parameters[0].Value = item.MyItemAPath;

		            var reader = command.ExecuteReader();
		            while (reader.Read())
		            {
			            latestURL = reader["TextURL"].ToString();
		            }

	            }

	            try
	            {
		            // UseShellExecute hands the string to the shell, which opens a URL in the
		            // default browser. An empty or unusable string throws, and the catch turns
		            // that into the "not a valid URL" message.
		            System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = latestURL, UseShellExecute = true });
	            }
	            catch
	            {
		            MessageBox.Show("有効なURLではありません",AppName,MessageBoxButton.OK,MessageBoxImage.Error);
	            }

            }
        }

        private void FolderSelectButton_Click(object sender, RoutedEventArgs e)
        {
	        var selectFolderWindow = new SelectFolderWindow1();
	        selectFolderWindow.ShowDialog();
	        // Clears the query before refreshing, so the newly selected folder is listed in full
	        // instead of filtered by the old words.
	        SearchTextBox.Text = "";
			SearchButton_Click(null, null);
        }

        private bool 対応ファイルか(string file)
        {
            // The check is case-insensitive because of ToLower, so "a.PDF" and "a.pdf" both pass.
            // Files with no extension give "" and are rejected.
            return Path.GetExtension(file).ToLower() == ".pdf";
        }
        /// <summary>
        /// Refills MyItems with the PDFs directly in the selected folder, without subfolders.
        /// MyItemHeart is not set here, so SearchButton_Click sets it afterwards.
        /// </summary>
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            var baseDirectory = Application.Current.Properties["選択フォルダー"].ToString();
			MyItems.Clear();
            string[] files = Directory.GetFiles(baseDirectory, "*.*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
	            if (対応ファイルか(file))
	            {
		            MyItem item = new MyItem();
		            item.MyItemAPath = file;
		            item.MyItemTitle = Path.GetFileNameWithoutExtension(file);
		            MyItems.Add(item);
	            }
            }
        }

		/// <summary>
		/// Reports whether a path is marked. It creates MY_HEART if missing, so it works even
		/// before any heart has been set. A missing row leaves i at 0 and returns false.
		/// </summary>
		private bool ハートがあるか(string APath)
        {
            using (var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + "\\PDF_Filer.db"))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        @"CREATE TABLE IF NOT EXISTS [MY_HEART](
                                    [TextAPath] TEXT NOT NULL PRIMARY KEY,
                                    [BoolHEART] BOOL
                                );";
                    command.ExecuteNonQuery();
                }

                using (var command = connection.CreateCommand())
                {
					command.CommandText =
						@"SELECT [BoolHEART] FROM [MY_HEART] WHERE [TextAPath] = $target";

		            command.Parameters.Add("$target", SqliteType.Text);
		            command.Parameters[0].Value = APath;

					var reader = command.ExecuteReader();
					int i = 0;
					while (reader.Read())
					{
						// BoolHEART is written as 1 or 0, so any non-zero value counts as marked.
						i = int.Parse(reader["BoolHEART"].ToString());
					}

					if (i == 0)
						return (false);

					return (true);
				}
			}
		}
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            var search = SearchTextBox.Text;
            // Splits on both the ASCII space and the full-width space. Empty text gives one empty
            // word, and Contains("") is true, so every item is kept. Repeated spaces also give
            // empty words that match everything.
            var words = search.Split(' ', '　');
            ReloadButton_Click(null,null);
            List<MyItem> sortItems = new List<MyItem>();
            // Copied out because MyItems is cleared below before the filtered items are added
            // back.
            foreach (var myItem in MyItems)
            {
	            sortItems.Add(myItem);
            }

            // Each word narrows the previous result, so an item is kept only if its title contains
            // every word, ignoring case. For example, "invoice tax" keeps "Tax Invoice" but drops
            // "Invoice".
            foreach (var word in words)
            {
	            //検索ワードが含まれているものを抽出
	            sortItems = sortItems.Where(item => item.MyItemTitle.ToLower().Contains(word.ToLower())).ToList();
            }
			MyItems.Clear();
			foreach (var sortItem in sortItems)
			{
				// Opens one database connection per listed item to choose its icon.
				if (ハートがあるか(sortItem.MyItemAPath) == true)
				{
					sortItem.MyItemHeart = APath_MyHeart;
				}
				else
				{
					sortItem.MyItemHeart = APath_MyHeart_Blank;
				}
				MyItems.Add(sortItem);
			}
        }

		private void HeartsButton_Click(object sender, RoutedEventArgs e)
		{

			List<MyItem> sortItems = new List<MyItem>();
			// Clears the query, because this view ignores it and lists every marked file instead.
			SearchTextBox.Text = "";
			string baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\PDF記事のまとめ";

			Directory.CreateDirectory(baseDirectory);
			// Scans the fixed base folder and all of its subfolders, not the selected folder.
			// Every file is checked, whatever its extension.
			string[] files = Directory.GetFiles(baseDirectory, "*.*", System.IO.SearchOption.AllDirectories);
			foreach (var file in files)
			{
					MyItem item = new MyItem() { MyItemAPath = file, MyItemTitle = Path.GetFileNameWithoutExtension(file) };
					if (ハートがあるか(item.MyItemAPath) == true)
					{
						sortItems.Add(item);
					}
			}

			MyItems.Clear();
			foreach (var sortItem in sortItems)
			{
				// Only marked files reached sortItems, so this second check normally gives each of
				// them the red icon.
				if (ハートがあるか(sortItem.MyItemAPath) == true)
				{
					sortItem.MyItemHeart = APath_MyHeart;
				}
				else
				{
					sortItem.MyItemHeart = APath_MyHeart_Blank;
				}
				MyItems.Add(sortItem);
			}

		}

		private void SearchAllButton_Click(object sender, RoutedEventArgs e)
        {
	        SearchAll();

        }

		private void SearchAll()
		{
			List<MyItem> sortItems = new List<MyItem>();
			var search = SearchTextBox.Text;
			// Searches the fixed base folder recursively, whatever folder is currently selected.
			string baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\PDF記事のまとめ";

			Directory.CreateDirectory(baseDirectory);
			string[] files = Directory.GetFiles(baseDirectory, "*.*", System.IO.SearchOption.AllDirectories).Where(f => 対応ファイルか(f)).ToArray();

			foreach (var file in files)
			{
				MyItem item = new MyItem() { MyItemAPath = file, MyItemTitle = Path.GetFileNameWithoutExtension(file) };
				// Matches the whole query as one substring and is case-sensitive, unlike
				// SearchButton_Click. An empty query gives IndexOf("") == 0, so every PDF is
				// listed.
				if (item.MyItemTitle.IndexOf(search) >= 0)
				{
					sortItems.Add(item);
				}
			}

			MyItems.Clear();
			foreach (var sortItem in sortItems)
			{
				if (ハートがあるか(sortItem.MyItemAPath) == true)
				{
					sortItem.MyItemHeart = APath_MyHeart;
				}
				else
				{
					sortItem.MyItemHeart = APath_MyHeart_Blank;
				}
				MyItems.Add(sortItem);
			}
		}


		private async void 文章ListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			MyItem item = 文章ListBox.SelectedItem as MyItem;
    
	        // A double-click on empty space can leave no selected item. In that case the method
	        // stops here before touching the main window.
	        if (item == null || string.IsNullOrWhiteSpace(item.MyItemAPath))
	        {
		        MessageBox.Show("ファイル情報が取得できませんでした。");
		        return;
	        }

			try
			{
				this.Cursor = Cursors.Wait; // マウスカーソルを砂時計にする
				item = 文章ListBox.SelectedItem as MyItem;
				// The as cast yields null if the page is not hosted directly in WindowMain. The
				// next line would then throw, and the general catch below reports it.
				var mainWindow = this.Parent as WindowMain;
				mainWindow.Navigate(mainWindow.My_page本);
				// The wait cursor stays until loading finishes. Each catch resets the cursor
				// itself, because the success path's reset is skipped when an exception is thrown.
				await mainWindow.My_page本.文章の表示(item);
				this.Cursor = Cursors.Arrow; // カーソルを元に戻す
				Console.WriteLine($"選択されたファイルパス: {item.MyItemAPath}");
			}
			catch (ArgumentException ex)
			{
				this.Cursor = Cursors.Arrow;
				MessageBox.Show($"ファイルの読み込みに失敗しました。\n{ex.Message}");
			}
			catch (Exception ex)
			{
				this.Cursor = Cursors.Arrow;
				MessageBox.Show($"予期せぬエラーが発生しました。\n{ex.Message}");
			}
		}

        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole query on focus, so typing replaces the previous search instead of
            // appending to it.
            SearchTextBox.SelectAll();
        }
    }
}
