/*
 * Stores memos, bookmarks and per-book data in SQLite files under the user's application-data
 * folder. Memos go to viewer.db and bookmarks to viewerBM.db; both use the same PdfHistory table
 * keyed by (FilePath, FilePage), and each read or save method for one has a twin for the other
 * that differs only in the file name. PDF_Filer.db holds the MY_HEART and MY_URL tables. The
 * matching Create method must run before a read or save, because only those methods create the
 * tables. ImportOldData copies PDF_Filer.db from the earlier folder and then renames the source so
 * the import happens once.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.IO;

namespace PDF_Filer.Models
{
    /// <summary>
    /// データベースの処理を管理するクラス
    /// </summary>
    public static class DB操作
    {
        //アプリケーション起動時すぐに作成する
        private static readonly string WORK_AREA_DB =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeDex\\PDF_FILER";

        /// <summary>
        /// ImportOldData reads PDF_Filer.db from this folder and leaves a renamed backup here.
        /// </summary>
        private static readonly string OLD_WORK_AREA_DB =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PDF_Filer";

        /// <summary>
        /// 旧アプリケーションの古いデータベースをコピーする
        /// </summary>
        public static void ImportOldData()
        {
            // After a successful run the source has been renamed, so later calls stop here.
            if (!File.Exists(OLD_WORK_AREA_DB + @"\PDF_Filer.db")) return;

            Directory.CreateDirectory(WORK_AREA_DB);//空のイメージフォルダーを作成する
            // The overwrite flag replaces any PDF_Filer.db already in the new folder with the old
            // one.
            File.Copy(OLD_WORK_AREA_DB + @"\PDF_Filer.db", WORK_AREA_DB + @"\PDF_Filer.db", true);

            try
            {
                // File.Move throws if the destination exists, so an earlier backup is removed
                // first; a failure here is ignored.
                File.Delete(OLD_WORK_AREA_DB + @"\PDF_Filer_旧データベース.db");
            }
            catch { }

            try
            {
                // Renaming the source is what marks the import as done; if it fails, the next call
                // copies the old file over the new one again.
                File.Move(OLD_WORK_AREA_DB + @"\PDF_Filer.db", OLD_WORK_AREA_DB + @"\PDF_Filer_旧データベース.db");
            }
            catch { }
        }

        /// <summary>
        /// 作業領域のデータベースを作成する
        /// 作業領域操作テーブルを担当する
        /// viewer.db PdfHistory
        /// </summary>
        public static void CreateDatabase()
        {
            // 指定したパスにディレクトリが存在しない場合は作成
            Directory.CreateDirectory(WORK_AREA_DB);

            // Sets up the native SQLite provider before the first connection; each create method
            // calls it.
            SQLitePCL.Batteries_V2.Init();

            // ReadWriteCreate creates viewer.db on first use; this file holds the memo rows.
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewer.db;Mode=ReadWriteCreate;");

            try
            {
                //データベース接続を作る
                // SQLite データベースに接続
                connection.Open();

                // テーブルを作成するクエリ
                string createTableQuery = @"
                CREATE TABLE IF NOT EXISTS PdfHistory (
                FilePath TEXT NOT NULL,
                FilePage INTEGER NOT NULL,
                FileMemo TEXT,
                LastOpened TEXT,
                LastPage INTEGER,
                ZoomLevel REAL,
                Tags TEXT,
                PRIMARY KEY (FilePath, FilePage)
            )";

                // テーブルを作成
                var command = connection.CreateCommand();
                command.CommandText = createTableQuery;
                // IF NOT EXISTS makes repeat calls harmless. An error from Open or the statement
                // is only written to the console, so startup continues even if the table was not
                // created.
                command.ExecuteNonQuery();


                // 接続を閉じる
                connection.Close();
            }
            catch (Exception ex)
            {
                // エラーハンドリング
                Console.WriteLine("Error creating database: " + ex.Message);
            }

        }

        /// <summary>
        /// 作業領域のデータベースを作成する
        /// しおり操作テーブルを担当する
        /// viewerBM.db PdfHistory
        /// </summary>
        public static void CreateDatabaseBookmark()
        {
            // 指定したパスにディレクトリが存在しない場合は作成
            Directory.CreateDirectory(WORK_AREA_DB);

            SQLitePCL.Batteries_V2.Init();

            // Bookmarks use a separate file with the same schema, so the same SQL serves both
            // kinds of entry without mixing them.
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewerBM.db;Mode=ReadWriteCreate;");

            try
            {
                //データベース接続を作る
                // SQLite データベースに接続
                connection.Open();

                // テーブルを作成するクエリ
                string createTableQuery = @"
                CREATE TABLE IF NOT EXISTS PdfHistory (
                FilePath TEXT NOT NULL,
                FilePage INTEGER NOT NULL,
                FileMemo TEXT,
                LastOpened TEXT,
                LastPage INTEGER,
                ZoomLevel REAL,
                Tags TEXT,
                PRIMARY KEY (FilePath, FilePage)
            )";

                // テーブルを作成
                var command = connection.CreateCommand();
                command.CommandText = createTableQuery;
                command.ExecuteNonQuery();

                // 接続を閉じる
                connection.Close();
            }
            catch (Exception ex)
            {
                // エラーハンドリング
                Console.WriteLine("Error creating database: " + ex.Message);
            }
        }

        /// <summary>
        /// 本管理のデートベースと本管理のテーブルMY_HEARTを作成する
        /// </summary>
        public static void CreateDB()
        {
            SQLitePCL.Batteries_V2.Init();

            // The folder is not created here; Page本棚's constructor creates it before calling this,
            // because Open fails without it.
            using (var conn = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\PDF_Filer.db;Mode=ReadWriteCreate;"))
            {
                //データベース接続を作る
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    //データベースにテーブルを作る
                    command.CommandText = "CREATE TABLE IF NOT EXISTS " +
                       "[MY_HEART](" +
                       "[TextAPath] TEXT NOT NULL PRIMARY KEY," +
                       "[BoolHEART] BOOL" +
                       ");";
                    // MY_HEART maps a book path, which is the primary key, to a boolean flag.
                    command.ExecuteNonQuery();
                }
            }

            // Without a Mode setting Microsoft.Data.Sqlite defaults to ReadWriteCreate, so this
            // behaves like the first connection.
            using (var conn = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\PDF_Filer.db"))
            {
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    //データベースにテーブルを作る
                    command.CommandText = "CREATE TABLE IF NOT EXISTS " +
                       "[MY_URL](" +
                       "[TextAPath] TEXT NOT NULL PRIMARY KEY," +
                       "[TextURL] TEXT" +
                       ");";
                    // MY_URL maps a book path to one URL text.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// しおりプレビュー画面でしおりリストを表示するために使う
        /// しおりプレビュー画面でのしおり更新時に使う
        /// </summary>
        public static List<BookmarkItem> Bookmark一覧の読み込み(string filePath)
        {
            List<BookmarkItem> bookmarkItems = new List<BookmarkItem>();

            // Dapper opens a closed connection for the query and closes it afterwards, so no Open
            // call is needed here.
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewerBM.db");

            // Rows come back in page order. For example, page 3 with memo "A" and page 5 with a
            // null memo yield a list containing only page 3.
            foreach (var item in connection.Query<BookmarkItem>(@"
                SELECT FilePath AS MyFilePath, FilePage AS MyFilePage, FileMemo AS MyFileMemo FROM PdfHistory WHERE FilePath = @FilePath 
                ORDER BY FilePage ASC", new { FilePath = filePath }))
            {
                // A null memo is turned into an empty string first, so a single check below drops
                // both null and empty memos.
                if (item.MyFileMemo == null) item.MyFileMemo = string.Empty;
                if (item.MyFileMemo != string.Empty)
                {
                    bookmarkItems.Add(item);
                }
            }
            return bookmarkItems;
        }

        /// <summary>
        /// しおりプレビュー画面でメモリストを表示するために使う
        /// しおりプレビュー画面でのメモ更新時に使う
        /// </summary>
        public static List<MemoItem> メモ一覧の読み込み(string filePath)
        {
            List<MemoItem> memoItems = new List<MemoItem>();

            // Same filtering as Bookmark一覧の読み込み, but reads the memo file.
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewer.db");

            foreach (var item in connection.Query<MemoItem>(@"
                SELECT FilePath AS MyFilePath, FilePage AS MyFilePage, FileMemo AS MyFileMemo FROM PdfHistory WHERE FilePath = @FilePath 
                ORDER BY FilePage ASC", new { FilePath = filePath }))
            {
                if (item.MyFileMemo == null) item.MyFileMemo = string.Empty;
                if (item.MyFileMemo != string.Empty)
                {
                    memoItems.Add(item);
                }
            }
            return memoItems;
        }

        /// <summary>
        /// 本プレビュー画面でメモを表示するために使う
        /// </summary>
        public static string メモの読み込み(string filePath, int filePage)
        {
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewer.db");

            // Because (FilePath, FilePage) is the primary key, at most one row matches, and ORDER
            // BY with LIMIT keeps that one. The result is null both when no row exists and when
            // FileMemo is null.
            var memo = connection.QueryFirstOrDefault<string>(@"
                SELECT FileMemo FROM PdfHistory WHERE FilePath = @FilePath AND FilePage = @FilePage 
                ORDER BY LastOpened DESC LIMIT 1", new { FilePath = filePath, FilePage = filePage });

            if (memo != null)
            {
                return memo;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 本プレビュー画面でメモの更新時に使う
        /// </summary>
        public static void メモの保存(string filePath, int filePage, string memo)
        {
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewer.db");
            // INSERT OR REPLACE replaces the whole row for the same path and page. Saving "" keeps
            // the row, but the list readers skip it, so it disappears from the memo list.
            connection.Execute(@"
                INSERT OR REPLACE INTO PdfHistory (FilePath, FilePage, FileMemo, LastOpened, LastPage, ZoomLevel, Tags) 
                VALUES (@FilePath, @FilePage, @Memo, @LastOpened, @LastPage, @ZoomLevel, @Tags)",
                new
                {
                    FilePath = filePath,
                    FilePage = filePage,
                    Memo = memo,
                    LastOpened = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    LastPage = filePage,
                    ZoomLevel = 1.0f,
                    Tags = ""
                });
        }

        /// <summary>
        /// 本プレビュー画面でＢｏｏｋｍａｒｋを表示するために使う
        /// </summary>
        public static string Bookmarkの読み込み(string filePath, int filePage)
        {
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewerBM.db");

            // Bookmark counterpart of メモの読み込み, reading viewerBM.db; it returns an empty string
            // when there is no row or no text.
            var memo = connection.QueryFirstOrDefault<string>(@"
                SELECT FileMemo FROM PdfHistory WHERE FilePath = @FilePath AND FilePage = @FilePage 
                ORDER BY LastOpened DESC LIMIT 1", new { FilePath = filePath, FilePage = filePage });

            if (memo != null)
            {
                return memo;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 本プレビュー画面でＢｏｏｋｍａｒｋを更新時する
        /// </summary>
        public static void Bookmarkの保存(string filePath, int filePage, string memo)
        {
            var connection = new SqliteConnection("Data Source=" + WORK_AREA_DB + @"\viewerBM.db");
            // Bookmark counterpart of メモの保存. Saving an empty string hides the page from
            // Bookmark一覧の読み込み.
            connection.Execute(@"
                INSERT OR REPLACE INTO PdfHistory (FilePath, FilePage, FileMemo, LastOpened, LastPage, ZoomLevel, Tags) 
                VALUES (@FilePath, @FilePage, @Memo, @LastOpened, @LastPage, @ZoomLevel, @Tags)",
                new
                {
                    FilePath = filePath,
                    FilePage = filePage,
                    Memo = memo,
                    LastOpened = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    LastPage = filePage,
                    ZoomLevel = 1.0f,
                    Tags = ""
                });
        }
    }
}
