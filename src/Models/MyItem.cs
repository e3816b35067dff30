/*
 * Holds one bookshelf entry's file path, title, heart-icon path and registered URL, and raises
 * PropertyChanged whenever one of them takes a new value so bound views refresh.
 */
using System.ComponentModel;

namespace PDF_Filer.Models
{
    /// <summary>
    /// 本棚の一覧に表示する１冊分のPDFファイル
    /// </summary>
    public class MyItem : INotifyPropertyChanged
    {
        /// <summary>
        /// PDFファイルのフルパス
        /// </summary>
        private string _MyItemAPath;
        public string MyItemAPath
        {
            get => _MyItemAPath;

            set
            {
                // The equality check stops a reassignment of the same string from raising a change
                // event; any different value, null included, raises exactly one.
                if (_MyItemAPath != value)
                {
                    _MyItemAPath = value;
                    // nameof keeps the raised name matching the property, so renaming the property
                    // cannot silently break bindings.
                    OnPropertyChanged(nameof(MyItemAPath));
                }
            }
        }
        /// <summary>
        /// 拡張子を除いたファイル名
        /// </summary>
        private string _MyItemTitle;
        public string MyItemTitle
        {
            get => _MyItemTitle;

            set
            {
                if (_MyItemTitle != value)
                {
                    _MyItemTitle = value;
                    OnPropertyChanged(nameof(MyItemTitle));
                }
            }
        }
        /// <summary>
        /// ハートのアイコンのパス
        /// </summary>
        private string _MyItemHeart;
        public string MyItemHeart
        {
            get => _MyItemHeart;

            set
            {
                if (_MyItemHeart != value)
                {
                    _MyItemHeart = value;
                    OnPropertyChanged(nameof(MyItemHeart));
                }
            }
        }
        /// <summary>
        /// 登録したURL
        /// </summary>
        private string _MyItemURL;
        public string MyItemURL
        {
            get => _MyItemURL;

            set
            {
                if (_MyItemURL != value)
                {
                    _MyItemURL = value;
                    OnPropertyChanged(nameof(MyItemURL));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is attached; handlers run
            // synchronously on the thread that set the property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
