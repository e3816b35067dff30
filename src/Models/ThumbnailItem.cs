/*
 * Row model for a page thumbnail grid. Only IsSelected notifies, and it does so on every set, even
 * when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace PDF_Filer.Models
{
    //登録Pageの一覧用にDataGridクラスを利用する大元
    public class ThumbnailItem : INotifyPropertyChanged
    {
        /// <summary>
        /// These plain properties raise no change notification, so later changes do not reach an
        /// already bound view.
        /// </summary>
        public int PageIndex { get; set; }
        public string 表示頁数 { get; set; }
        public ImageSource Image { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
