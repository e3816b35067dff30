/*
 * Tests DB操作 against real SQLite files: memos saved, overwritten and listed per file in page
 * order, bookmarks kept apart from memos, the old database imported only once, and Japanese paths
 * surviving the Shift-JIS conversion. A module initializer points the application-data folder at a
 * fresh temporary one before any test runs. Each test uses its own PDF path, so tests sharing one
 * database do not see each other's rows.
 */
using Microsoft.Data.Sqlite;
using PDF_Filer.Models;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace PDF_Filer.Tests
{
    public class DB操作Tests
    {
        /// <summary>
        /// DB操作 reads the application-data folder once, when it is first used. On Linux its backslash paths
        /// become file names in the parent of that folder, so the folder sits one level inside a fresh one.
        /// </summary>
        [ModuleInitializer]
        internal static void アプリケーションデータを一時フォルダーにする()
        {
            // A random folder name gives every run empty data, so counts and the import check
            // cannot pick up files from earlier runs.
            string fresh = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(fresh, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(fresh, "config"));
        }

        /// <summary>
        /// Evaluated after the module initializer, so it resolves to the fresh config folder.
        /// </summary>
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        private static long Count(string db, string sql)
        {
            // Pooling=False lets the file be released when the connection is disposed, so no
            // pooled handle stays open on it.
            using var connection = new SqliteConnection("Data Source=" + db + ";Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
            return (long)command.ExecuteScalar();
        }

        [Fact]
        public void 頁のメモは保存すると読み込め_上書きでき_無い頁は空になる()
        {
            DB操作.CreateDatabase();
            DB操作.メモの保存(@"C:\本\memo.pdf", 3, "最初");
            Assert.Equal("最初", DB操作.メモの読み込み(@"C:\本\memo.pdf", 3));

            DB操作.メモの保存(@"C:\本\memo.pdf", 3, "二度目");
            Assert.Equal("二度目", DB操作.メモの読み込み(@"C:\本\memo.pdf", 3));
            // Page 4 was never saved, so the read gives an empty string rather than null.
            Assert.Equal("", DB操作.メモの読み込み(@"C:\本\memo.pdf", 4));
        }

        [Fact]
        public void メモ一覧はそのファイルのメモだけを頁順に空のメモを除いて返す()
        {
            DB操作.CreateDatabase();
            DB操作.メモの保存(@"C:\本\list.pdf", 9, "九");
            DB操作.メモの保存(@"C:\本\list.pdf", 2, "二");
            // The empty memo on page 5 must not appear in the list, and other.pdf checks that the
            // list is filtered by path.
            DB操作.メモの保存(@"C:\本\list.pdf", 5, "");
            DB操作.メモの保存(@"C:\本\other.pdf", 1, "別");

            var list = DB操作.メモ一覧の読み込み(@"C:\本\list.pdf");

            // Saved as 9 then 2 but expected as 2, 9, so the list is ordered by page, not by
            // insertion.
            Assert.Equal(new[] { 2, 9 }, list.Select(m => m.MyFilePage));
            Assert.Equal(new[] { "二", "九" }, list.Select(m => m.MyFileMemo));
            Assert.All(list, m => Assert.Equal(@"C:\本\list.pdf", m.MyFilePath));
        }

        [Fact]
        public void しおりはメモと別のデータベースにあり_空で保存すると一覧から外れる()
        {
            DB操作.CreateDatabase();
            DB操作.CreateDatabaseBookmark();
            DB操作.メモの保存(@"C:\本\bm.pdf", 1, "メモ");
            DB操作.Bookmarkの保存(@"C:\本\bm.pdf", 4, "4頁");
            DB操作.Bookmarkの保存(@"C:\本\bm.pdf", 7, "7頁");

            Assert.Equal(new[] { 4, 7 }, DB操作.Bookmark一覧の読み込み(@"C:\本\bm.pdf").Select(b => b.MyFilePage));
            Assert.Equal(new[] { 1 }, DB操作.メモ一覧の読み込み(@"C:\本\bm.pdf").Select(m => m.MyFilePage));

            DB操作.Bookmarkの保存(@"C:\本\bm.pdf", 4, "");
            Assert.Equal(new[] { 7 }, DB操作.Bookmark一覧の読み込み(@"C:\本\bm.pdf").Select(b => b.MyFilePage));
        }

        [Fact]
        public void 旧データベースは一度だけ取り込まれ_CreateDBは取り込んだ行を残してテーブルを足す()
        {
            string oldDb = AppData + @"\PDF_Filer\PDF_Filer.db";
            string newDb = AppData + @"\TalbeDex\PDF_FILER\PDF_Filer.db";
            using (var connection = new SqliteConnection("Data Source=" + oldDb + ";Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                // One seeded row lets the later count prove the import ran exactly once.
                command.CommandText = "CREATE TABLE OLD_DATA (TextAPath TEXT); INSERT INTO OLD_DATA VALUES ('C:\\本\\old.pdf');";
                command.ExecuteNonQuery();
            }

            DB操作.ImportOldData();

            // The import moves the old file away and keeps it under a renamed name.
            Assert.False(File.Exists(oldDb));
            Assert.True(File.Exists(AppData + @"\PDF_Filer\PDF_Filer_旧データベース.db"));
            DB操作.CreateDB();
            // A second import would copy over the work area again and lose the tables CreateDB added.
            DB操作.ImportOldData();

            Assert.Equal(1, Count(newDb, "SELECT COUNT(*) FROM OLD_DATA"));
            // Both tables added by CreateDB must survive the second ImportOldData call.
            Assert.Equal(2, Count(newDb, "SELECT COUNT(*) FROM sqlite_master WHERE name IN ('MY_HEART', 'MY_URL')"));
        }

        [Fact]
        public void 日本語のパスはShiftJISへの変換で変わらない()
        {
            string path = @"C:\Users\太郎\Desktop\PDF記事のまとめ\資料.pdf";
            Assert.Equal(path, 文字形式の変換.ConvertUtf8ToShiftJis(path));
        }
    }
}
