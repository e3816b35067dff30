/*
 * View model for one PDF page in a list: a rendered bitmap and its page number. The optional path,
 * page and memo properties let the same type also represent a bookmark or memo entry. Every setter
 * compares the new value with the stored one and raises PropertyChanged only on a change, so bound
 * views refresh only when something actually differs. Notifications fire synchronously on the
 * thread that sets the property.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace PDF_Filer.Models
{
    /// <summary>
    /// MyPageモデル
    /// </summary>
    public class MyPage : INotifyPropertyChanged
    {
        /// <summary>
        /// PDFファイルのイメージファイルからビットマップの情報を作成したもの
        /// </summary>
        private BitmapImage _MyBitmapImage;
        public BitmapImage MyBitmapImage
        {
            get => _MyBitmapImage;

            set
            {
                // BitmapImage is compared by reference, so assigning a new image object with the
                // same pixels still notifies.
                if (_MyBitmapImage != value)
                {
                    _MyBitmapImage = value;
                    OnPropertyChanged(nameof(MyBitmapImage));
                }
            }
        }
        /// <summary>
        /// PDFファイルのページ数
        /// </summary>
        private int _MyPageNum;
        /// <summary>
        /// MyPageNum is the page shown in the list, separate from MyFilePage, which belongs to the
        /// bookmark or memo.
        /// </summary>
        public int MyPageNum
        {
            get => _MyPageNum;

            set
            {
                // An int comparison, so setting the same number twice raises only one
                // notification.
                if (_MyPageNum != value)
                {
                    _MyPageNum = value;
                    OnPropertyChanged(nameof(MyPageNum));
                }
            }
        }

        /// <summary>
        /// しおり・メモに登録されているPDFファイルのフルパス
        /// (しおり・メモの時だけ使われる)
        /// </summary>
        private string _MyFilePath;
        public string MyFilePath
        {
            get => _MyFilePath;

            set
            {
                if (_MyFilePath != value)
                {
                    _MyFilePath = value;
                    OnPropertyChanged(nameof(MyFilePath));
                }
            }
        }
        /// <summary>
        /// しおり・メモに登録されているPDFファイルのページ数
        /// (しおり・メモの時だけ使われる)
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
        /// しおり・メモページ登録したメモのタイトルに当たる
        /// (しおり・メモの時だけ使われる)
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
            // A null-conditional call, so setters may run before any view subscribes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
