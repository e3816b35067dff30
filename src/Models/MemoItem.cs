/*
 * Holds one memo entry: the PDF path, the page and the memo text used as its title. It has the
 * same shape as BookmarkItem and is filled the same way by DB操作.メモ一覧の読み込み from viewer.db through
 * aliased columns. Each setter raises PropertyChanged only when the new value differs from the
 * stored one, so re-assigning an equal value leaves bound views untouched.
 */
using System.ComponentModel;

namespace PDF_Filer.Models
{
    public class MemoItem : INotifyPropertyChanged
    {
        /// <summary>
        /// メモに登録されているPDFファイルのフルパス
        /// </summary>
        private string _MyFilePath;
        public string MyFilePath
        {
            get => _MyFilePath;

            set
            {
                // The string comparison is by value, so an equal text from a new query raises no
                // notification.
                if (_MyFilePath != value)
                {
                    _MyFilePath = value;
                    OnPropertyChanged(nameof(MyFilePath));
                }
            }
        }
        /// <summary>
        /// メモに登録されているPDFファイルのページ数
        /// </summary>
        private int _MyFilePage;
        public int MyFilePage
        {
            get => _MyFilePage;

            set
            {
                if (_MyFilePage != value)
                {
                    _MyFilePage = value;
                    OnPropertyChanged(nameof(MyFilePage));
                }
            }
        }
        /// <summary>
        /// 登録したメモのタイトルに当たる
        /// </summary>
        private string _MyFileMemo;
        public string MyFileMemo
        {
            get => _MyFileMemo;

            set
            {
                if (_MyFileMemo != value)
                {
                    _MyFileMemo = value;
                    OnPropertyChanged(nameof(MyFileMemo));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and the null-conditional call skips it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
