/*
 * Code-behind for a WPF page that shows a PDF as a vertical list of page images, with a thumbnail
 * strip, zoom, per-page memos and bookmarks kept through DB操作, and printing. 文章の表示 loads the
 * document, and 全ページ読み込みAsync renders every page into G_ページ画像一覧 (bound to LvDocument), builds
 * thumbnails and fills the memo and bookmark lists. After layout, ページ位置の再計算 fills G_ページ位置Y and
 * G_ページ高さ, keyed by 0-based page index. The scroll, jump, zoom and DPI handlers read these maps to
 * turn pages into ScrollViewer offsets, using the device transform M22 and G_ズーム倍率. G_ページ番号 is the
 * shared current page; it drives the page label, memo text, thumbnail highlight and current-page
 * printing. Many steps are queued through the Dispatcher so that they run only after WPF has
 * finished layout.
 */
using Microsoft.Data.Sqlite;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Dapper;
using PDF_Filer.Models;
using PdfiumViewer;
using Button = System.Windows.Controls.Button;
using Canvas = System.Windows.Controls.Canvas;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using PdfDocument = PdfiumViewer.PdfDocument;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;


namespace PDF_Filer.Views
{
    /// <summary>
    /// Page本.xaml の相互作用ロジック
    /// </summary>
    public partial class Page本 : Page
    {

        /// <summary>
        /// Binds the memo and bookmark lists to the two ObservableCollections once, so later
        /// Clear/Add calls show up without rebinding.
        /// </summary>
        public Page本()
        {
            InitializeComponent();

            LvMemoList.ItemsSource = G_メモ一覧;
            LvBookmarkList.ItemsSource = G_Bookmark一覧;
            Popupの初期設定();

            // Slider range is in percent: 20 and 300 are ズーム最小値 0.2 and ズーム最大値 3.0 times 100, the
            // same scale ズーム更新 writes back as 新倍率 * 100.
            ZoomSlider.Minimum = 20;
            ZoomSlider.Maximum = 300;
        }

        #region field
        /// <summary>
        /// Flag values passed to mouse_event by DoMouseClick: 2 presses the left button and 4
        /// releases it.
        /// </summary>
        private const int MOUSEEVENTF_LEFTDOWN = 2;
        private const int MOUSEEVENTF_LEFTUP = 4;

        /// <summary>
        /// Win32 mouse_event import; DoMouseClick passes zero for the movement and extra data, so
        /// the press and release land at the current cursor position.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "mouse_event", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint cButtons, uint dwExtraInfo);

        /// <summary>
        /// Work folder under roaming application data; 文章の表示 puts the fallback copy of the PDF here
        /// and Btn現在頁の画像印刷 writes its PNG here.
        /// </summary>
        private static readonly string WORK_AREA_DB = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeDex\\PDF_FILER";

        private readonly string AppName = "PDF FILER";
        /// <summary>
        /// True only while ズーム更新 runs, so the ScrollChanged events raised by its own scroll calls
        /// are swallowed instead of triggering ページ情報の再設定 mid-zoom.
        /// </summary>
        private bool G_ズーム中 = false;
        /// <summary>
        /// When true, ページ番号の判定 returns early; ページ位置の再計算 sets it back to false when it finishes.
        /// </summary>
        private bool G_ページ切り替え中 = false;
        /// <summary>
        /// G_ファイルパス is the path as given by the item and is the key for every memo and bookmark DB
        /// call; G_読み込みパス is the path actually loaded (converted or work copy), which
        /// RenderPageToBitmap opens again.
        /// </summary>
        private string G_ファイルパス = "";
        private string G_読み込みパス = "";
        private PdfDocument G_pdfDoc;
        /// <summary>
        /// 0-based page index; the label, the DB calls and the print ranges all add 1.
        /// </summary>
        private int G_ページ番号;
        private int G_ページ数;
        private double G_ズーム倍率 = 1.0;
        private ObservableCollection<MyPage> G_ページ画像一覧 = new ObservableCollection<MyPage>();
        /// <summary>
        /// All four maps are keyed by 0-based page index. ページ位置の再計算 stores Y and height as layout
        /// value / dpiY * G_ズーム倍率, so callers multiply by M22 to get a scroll offset.
        /// </summary>
        private Dictionary<int, double> G_ページ位置Y = new Dictionary<int, double>();
        public Dictionary<int, double> G_ページ高さ = new Dictionary<int, double>();
        private Dictionary<int, double> G_ページ位置X = new Dictionary<int, double>();
        public Dictionary<int, double> G_ページ幅 = new Dictionary<int, double>();

        private ObservableCollection<ThumbnailItem> ThumbnailItems = new ObservableCollection<ThumbnailItem>();

        private ObservableCollection<MemoItem> G_メモ一覧 = new ObservableCollection<MemoItem>();
        private ObservableCollection<BookmarkItem> G_Bookmark一覧 = new ObservableCollection<BookmarkItem>();
        /// <summary>
        /// Rebuilt by ページ情報の再設定 from container positions, with a 1-based PageNumber; only ページ番号更新
        /// reads it.
        /// </summary>
        private List<PageInfo> G_ページ情報リスト = new List<PageInfo>();

        /// <summary>
        /// Resolution used by ページの取得 for the main page images and for the image-print path.
        /// </summary>
        private const int IMG_DPI = 192;
        /// <summary>
        /// One wheel notch moves the factor by 0.1, for example 1.0 to 1.1, and the result is
        /// clamped to the range 0.2 to 3.0.
        /// </summary>
        private const double ズーム最小値 = 0.2;
        private const double ズーム最大値 = 3.0;
        private const double ズームステップ = 0.1;
        /// <summary>
        /// Drag-selection state for the per-page canvas: _selectionRect is non-null from MouseDown
        /// until MouseUp, and MouseMove only resizes it while it exists.
        /// </summary>
        private Point _startPoint;
        private System.Windows.Shapes.Rectangle _selectionRect;
        #endregion field

        /// <summary>
        /// Sends a press, blocks the calling thread for 50 ms, then sends the release.
        /// </summary>
        public static void DoMouseClick()
        {
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            Thread.Sleep(50);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }

        #region イベントメソッド

        #region ★★★表示系★★★

        /// <summary>
        /// Normalises the rectangle so that dragging left or up also works: start (100,80) and
        /// current (60,120) give left 60, top 80, width 40 and height 40.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Canvas canvas = sender as Canvas;

            if (e.LeftButton == MouseButtonState.Pressed && _selectionRect != null)
            {
                Point currentPoint = e.GetPosition(canvas);

                double x = Math.Min(currentPoint.X, _startPoint.X);
                double y = Math.Min(currentPoint.Y, _startPoint.Y);
                double width = Math.Abs(currentPoint.X - _startPoint.X);
                double height = Math.Abs(currentPoint.Y - _startPoint.Y);

                Canvas.SetLeft(_selectionRect, x);
                Canvas.SetTop(_selectionRect, y);
                _selectionRect.Width = width;
                _selectionRect.Height = height;
            }
        }

        /// <summary>
        /// The start point is in canvas coordinates; ページ番号の表示 places the zero-size rectangle there.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            _startPoint = e.GetPosition(canvas);

            ページ番号の表示(sender, _startPoint);
        }

        /// <summary>
        /// Expects the canvas to sit in a Grid whose first child is the page Image, with a Tag
        /// holding its 0-based index. It sets the current page, label, memo text and thumbnail
        /// highlight directly, without scrolling.
        /// </summary>
        private void ページ番号の表示(object sender, Point _startPoint)
        {
            Canvas canvas = sender as Canvas;

            // 前回の矩形をクリア
            canvas.Children.Clear();

            // 新しい矩形を生成
            _selectionRect = new System.Windows.Shapes.Rectangle
            {
                Stroke = System.Windows.Media.Brushes.DeepSkyBlue,
                StrokeThickness = 1,
                Fill = new SolidColorBrush(Color.FromArgb(50, 0, 191, 255))
            };
            Canvas.SetLeft(_selectionRect, _startPoint.X);
            Canvas.SetTop(_selectionRect, _startPoint.Y);
            canvas.Children.Add(_selectionRect);

            // クリックしたページ番号の特定
            Grid parentGrid = canvas.Parent as Grid;               // 親Grid
            Image image = parentGrid.Children[0] as Image;         // 最初の子（画像）
            // int.Parse throws if the Tag text is not an integer.
            int clickedPageIndex = int.Parse(image.Tag.ToString());// TagがPageIndexならこれでOK

            G_ページ番号 = clickedPageIndex;
            TxtPageInfo.Text = $"{clickedPageIndex + 1} / {G_ページ数}";
            Memo.Text = DB操作.メモの読み込み(G_ファイルパス, clickedPageIndex + 1);

            // 選択状態の更新
            if (ThumbnailItems != null)
            {
                foreach (var item in ThumbnailItems)
                {
                    item.IsSelected = item.PageIndex == clickedPageIndex;
                }
            }
        }

        /// <summary>
        /// Converts the scroll offset into the list's units (offset / dpiY / zoom). For example, an
        /// offset of 2400 with dpiY 1.5 and zoom 1.0 gives 1600, which selects the page spanning
        /// 1500–2500. The display is updated only when the page changes, which avoids repeated memo
        /// reads.
        /// </summary>
        private void ページ番号更新()
        {
            var source = PresentationSource.FromVisual(this);
            Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
            double dpiY = m.M22;
            double zoom = G_ズーム倍率;
            double offsetY = MainScrollViewer.VerticalOffset / dpiY / zoom;

            var pageInfo = G_ページ情報リスト.FirstOrDefault(p => p.Top <= offsetY && p.Bottom > offsetY);
            if (pageInfo != null && G_ページ番号 != pageInfo.PageNumber - 1)
            {
                G_ページ番号 = pageInfo.PageNumber - 1;
                更新ページ番号表示();
            }
        }

        /// <summary>
        /// Scroll events outside a zoom rebuild the page positions and the current page; those
        /// raised during ズーム更新 are marked handled and ignored.
        /// </summary>
        private void MainScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (G_ズーム中)
            {
                e.Handled = true;
                return; // ズーム中のScrollChangedは無視
            }
            else
            {
                ページ情報の再設定();
            }
        }

        /// <summary>
        /// async void fire-and-forget. The Loaded priority lets the pending layout pass finish
        /// first. The order matters: the maps are refreshed, then the list is rebuilt, then the
        /// page number is read from the list.
        /// </summary>
        private async void ページ情報の再設定()
        {
            await Dispatcher.InvokeAsync(() =>
            {
                ZoomContainer.UpdateLayout();
                LvDocument.UpdateLayout();

                ページ位置の再計算();

                // スクロール位置からページ番号を取得して表示更新
                G_ページ情報リスト = ページ情報リスト取得();
                ページ番号更新();
            }, DispatcherPriority.Loaded);
        }
        /// <summary>
        /// Highlights only the clicked thumbnail, refreshes the maps so they match the current
        /// layout, and then scrolls. Because the stored y is positionY / dpiY * zoom, y * dpiY
        /// scrolls to positionY * zoom. adaptZoom is only logged.
        /// </summary>
        private void Thumbnail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image image)
            {
                if (image.DataContext is ThumbnailItem thumbnail)
                {
                    // すべてのページの IsSelected を false にする
                    foreach (var page in ThumbnailItems)
                    {
                        page.IsSelected = false;
                    }

                    // クリックされたページだけ選択状態にする
                    thumbnail.IsSelected = true;

                    ページ位置の再計算();

                    // ページ位置にスクロール移動
                    if (G_ページ位置Y.TryGetValue(thumbnail.PageIndex, out double y))
                    {
                        var source = PresentationSource.FromVisual(this);
                        Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
                        double dpiY = m.M22;

                        double adaptZoom =
                            (ZoomContainer.LayoutTransform is ScaleTransform zoomScale)
                            ? zoomScale.ScaleY
                            : 1.0;

                        Console.WriteLine();
                        MainScrollViewer.ScrollToVerticalOffset(y * dpiY);

                        // ページ番号更新
                        G_ページ番号 = thumbnail.PageIndex;
                        更新ページ番号表示();

                        Console.WriteLine(
                            $"<Thumbnail_MouseDown> G_ページ番号 = {thumbnail.PageIndex}, dpiY={dpiY}, " +
                            $"G_ズーム倍率 = {G_ズーム倍率}, zoomScale={adaptZoom}"
                        );
                    }
                }
            }
        }
        //== 親を探して、指定された型（T）の最初の祖先（parent）を取得する
        /// <summary>
        /// 親を探して、指定された型（T）の最初の祖先（parent）を取得する
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Reads the memo for the 1-based page on every call. Assigning Memo.Text can raise
        /// Memo_TextChanged, which saves the text back and reloads the memo list.
        /// </summary>
        private void 更新ページ番号表示()
        {
            TxtPageInfo.Text = $"{G_ページ番号 + 1} / {G_ページ数}";
            Memo.Text = DB操作.メモの読み込み(G_ファイルパス, G_ページ番号 + 1);

            // サムネイル選択状態の反映
            if (ThumbnailItems != null)
            {
                foreach (var item in ThumbnailItems)
                {
                    item.IsSelected = (item.PageIndex == G_ページ番号);
                }
            }
        }

        /// <summary>
        /// Renders the pages one at a time on the thread pool while the UI thread updates the
        /// progress window. A page that fails to render adds no entry, so later pages move up in
        /// the list. When rendering ends, it waits for the ListBox containers to exist before it
        /// measures positions.
        /// </summary>
        private async Task 全ページ読み込みAsync(PdfDocument pdfDoc)
        {
            Window進捗 進捗ウインドウ = new Window進捗();
            進捗ウインドウ.Show();

            G_ページ画像一覧.Clear();
            進捗ウインドウ.SetMax(pdfDoc.PageCount);
            for (int i = 0; i < pdfDoc.PageCount; i++)
            {
                MyPage page = new MyPage();
                // Each render is awaited before the loop increments i, so the lambda always sees
                // the current page number.
                BitmapImage image = await Task.Run(() => ページの取得(i, pdfDoc));
                if (image == null)
                {
                    Console.WriteLine($"ページ {i} の画像が取得できませんでした。");
                    continue;  // 取得できなかったページはスキップ
                }
                page.MyPageNum = i;
                page.MyBitmapImage = image;

                G_ページ画像一覧.Add(page);
                進捗ウインドウ.SetProgress(i + 1);
            }
            // ItemsSource is assigned only after every page is added, so the list generates its
            // containers once.
            LvDocument.ItemsSource = G_ページ画像一覧;
            GenerateThumbnails();
            メモの一覧の表示();
            しおりの一覧の表示();

            更新ページ番号表示();

            // Waits until the generator reports ContainersGenerated; the handler removes itself on
            // the first such status, because positions cannot be measured before containers exist.
            var tcs = new TaskCompletionSource<bool>();
            EventHandler handler = null;
            handler = (_, __) =>
            {
                if (LvDocument.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    LvDocument.ItemContainerGenerator.StatusChanged -= handler;
                    tcs.SetResult(true);
                }
            };
            LvDocument.ItemContainerGenerator.StatusChanged += handler;
            await tcs.Task;
            // Render priority runs this after the new containers have been laid out; the zoom
            // centre is then set to the middle of the viewport.
            await Dispatcher.InvokeAsync(() =>
            {
                ZoomContainer.UpdateLayout();
                LvDocument.UpdateLayout();

                ページ位置の再計算();

                var center = new Point(
                   MainScrollViewer.ViewportWidth / 2,
                   MainScrollViewer.ViewportHeight / 2
                );
                ZoomTransform.CenterX = center.X;
                ZoomTransform.CenterY = center.Y;
            }, DispatcherPriority.Render);

            Console.WriteLine($"全ページ読み込み完了: {G_ページ画像一覧.Count} ページ");
            Console.WriteLine($"ページ位置登録数: {G_ページ位置Y.Count}, 高さ登録数: {G_ページ高さ.Count}");

            進捗ウインドウ.Close();
        }
        /// <summary>
        /// Keeps the point under the cursor roughly fixed. Horizontally, offset 100, mouse X 50,
        /// dpiScaleX 1.5 and zoom 1.0 to 1.1 give (100+75)*1.1−75 = 117.5. The vertical formula
        /// uses mouse Y without the DPI factor: offset 500, Y 200 gives 700*1.1−200 = 570.
        /// </summary>
        private void ズーム更新(double 新倍率, Point マウス位置)
        {
            // ズーム倍率が変わっていないなら処理不要
            if (Math.Abs(新倍率 - G_ズーム倍率) < 0.001)
                return;

            // Returns without changing any state if any of the three elements is not available.
            if (ZoomTransform == null || ZoomContainer == null || MainScrollViewer == null)
                return;


            // Set before any scroll call so that MainScrollViewer_ScrollChanged ignores the
            // scrolls this method causes.
            G_ズーム中 = true;

            double oldZoom = G_ズーム倍率;
            G_ズーム倍率 = 新倍率;

            ZoomSlider.Value = 新倍率 * 100;

            ZoomTransform.ScaleX = 新倍率;
            ZoomTransform.ScaleY = 新倍率;

            // DPI スケーリング
            var source = PresentationSource.FromVisual(MainScrollViewer);
            double dpiXZure = 96.0;
            double dpiYZure = 96.0;
            if (source?.CompositionTarget != null)
            {
                dpiXZure = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                dpiYZure = 96.0 * source.CompositionTarget.TransformToDevice.M22;
            }

            double dpiScaleX = dpiXZure / 96.0;
            double dpiScaleY = dpiYZure / 96.0;

            // Zoom倍率比を使って調整
            double scrollOffsetX = (MainScrollViewer.HorizontalOffset + マウス位置.X * dpiScaleX) * (新倍率 / oldZoom) - マウス位置.X * dpiScaleX;
            MainScrollViewer.ScrollToHorizontalOffset(scrollOffsetX);


            double scrollOffsetY = (MainScrollViewer.VerticalOffset + マウス位置.Y) * (新倍率 / oldZoom) - マウス位置.Y;
            MainScrollViewer.ScrollToVerticalOffset(scrollOffsetY);

            MainScrollViewer.ScrollToHorizontalOffset(scrollOffsetX);
            ズーム倍率表示.Text = $"{(int)(新倍率 * 100)}%";

            // Only queues work at Loaded priority; it runs after this method has returned and
            // G_ズーム中 is false again.
            ズーム完了時();

            G_ズーム中 = false;
        }

        /// <summary>
        /// ページの見た目を変更して、実際のページ情報に再設定する
        /// </summary>
        private void ズーム完了時()
        {
            // UI更新をKeepしつつタイミング待ち（Loaded or Dispatcher経由）
            Dispatcher.InvokeAsync(() =>
            {
                // Runs after layout has applied the new scale. Positions are taken first; heights
                // are then overwritten from container heights, and the page at the viewport centre
                // is chosen from both.
                ページ位置の再計算();
                ページ高さの再取得();
                ページ番号の判定();
            }, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Finds the page containing the viewport centre, in offset / dpiY units. Offset 1000,
        /// viewport 600 and dpiY 1.25 give (1000+300)/1.25 = 1040, which matches a page with top
        /// 900 and height 400. The first match in dictionary order wins. The same value also
        /// becomes the zoom centre.
        /// </summary>
        private void ページ番号の判定()
        {
            if (G_ズーム中 || G_ページ切り替え中)
                return;

            // ページ情報がまだ取れていないなら処理しない
            if (G_ページ位置Y.Count == 0 || G_ページ高さ.Count == 0)
                return;

            var source = PresentationSource.FromVisual(this);
            Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
            double dpiY = m.M22;

            // 中央Yを反映（必要なら）
            double viewportCenterYPixel = MainScrollViewer.VerticalOffset + MainScrollViewer.ViewportHeight / 2f;
            double centerYDIP = viewportCenterYPixel / dpiY;

            ZoomTransform.CenterY = centerYDIP;

            // ページ位置の探索
            int 新しいページ番号 = -1;
            foreach (var kvp in G_ページ位置Y)
            {
                if (G_ページ高さ.TryGetValue(kvp.Key, out double height))
                {
                    double top = kvp.Value;
                    double bottom = top + height;

                    if (centerYDIP >= top && centerYDIP < bottom)
                    {
                        新しいページ番号 = kvp.Key;
                        break;
                    }
                }
            }

            if (新しいページ番号 != -1 && 新しいページ番号 != G_ページ番号)
            {
                G_ページ番号 = 新しいページ番号;
                更新ページ番号表示();

                if (ThumbnailItems != null)
                {
                    foreach (var item in ThumbnailItems)
                    {
                        item.IsSelected = item.PageIndex == G_ページ番号;
                    }
                }
            }
        }

        /// <summary>
        /// Only realised, loaded containers are included. Positions are in ZoomContainer's own
        /// coordinates, so its LayoutTransform scale is not applied. PageNumber is 1-based.
        /// </summary>
        private List<PageInfo> ページ情報リスト取得()
        {
            List<PageInfo> ページ情報リスト = new List<PageInfo>();

            for (int index = 0; index < LvDocument.Items.Count; index++)
            {
                ListBoxItem item = LvDocument.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (item != null && item.IsLoaded)
                {
                    Point position = item.TransformToAncestor(ZoomContainer).Transform(new Point(0, 0));
                    double y = position.Y;
                    double height = item.ActualHeight;
                    double bottom = y + height;

                    ページ情報リスト.Add(new PageInfo
                    {
                        PageNumber = index + 1,
                        Top = y,
                        Bottom = bottom
                    });
                }
            }

            return ページ情報リスト;
        }

        /// <summary>
        /// Clears the Y and height maps, then refills them per page image as value / dpiY *
        /// G_ズーム倍率. An image top at 2000 with dpiY 1.25 and zoom 1.2 stores 1920; a height of 1100
        /// stores 1056. Widths are divided by dpiX only and are never cleared.
        /// </summary>
        private void ページ位置の再計算()
        {
            var source = PresentationSource.FromVisual(this);
            Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
            double dpiX = m.M11;
            double dpiY = m.M22;

            G_ページ位置Y.Clear();
            G_ページ高さ.Clear();

            for (int index = 0; index < LvDocument.Items.Count; index++)
            {
                ListBoxItem item = LvDocument.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;

                // If generation has not finished, the method returns at the first index and leaves
                // both maps empty; Jump and the thumbnail click then find nothing to scroll to.
                if (LvDocument.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    Console.WriteLine("警告: コンテナ未生成");
                    return;
                }

                if (ZoomContainer == null)
                {
                    Console.WriteLine("警告: ZoomContainer が null");
                    continue;
                }

                var page = LvDocument.Items[index] as MyPage;
                page.MyPageNum = index;
                if (page == null)
                {
                    Console.WriteLine($"警告: Page {index} の MyPage オブジェクトが取得できません");
                    continue;
                }

                Image image = FindVisualChild<Image>(item);

                // Pages whose image has not been measured yet are skipped, so the map can have
                // gaps until a later recalculation.
                if (image == null || image.RenderSize.Height == 0)
                {
                    Console.WriteLine($"警告: Page {index} の画像が未ロードまたは高さが 0");
                    continue;
                }

                // ZoomContainer で絶対位置（ズーム拡大前の位置）
                Point positionY = image.TranslatePoint(new Point(0, 0), ZoomContainer);

                if (ZoomContainer.LayoutTransform is ScaleTransform actualZoom)
                {
                    Console.WriteLine($"zoomScale = {actualZoom.ScaleY}");
                }
                else
                {
                    Console.WriteLine("警告: LayoutTransform が ScaleTransform ではない");
                }

                Console.WriteLine($"ページ位置の再計算：zoomScale = {G_ズーム倍率}, G_倍率 = {G_ズーム倍率})");
                double correctedY = positionY.Y / dpiY * G_ズーム倍率;
                double rendererHeight = image.RenderSize.Height;
                if (double.IsNaN(rendererHeight) || rendererHeight < 1)
                {
                    Console.WriteLine($"警告: Page {index} の高さが不正 ({rendererHeight})");
                    continue;
                }
                double correctedHeight = rendererHeight / dpiY * G_ズーム倍率;

                G_ページ位置Y[index] = correctedY;
                G_ページ高さ[index] = correctedHeight;

                Console.WriteLine($"<ページ位置の再計算> 初期 Page {index}: G_ズーム倍率 = {G_ズーム倍率}, " +
                                    $"positionY={positionY.Y}, correctedY={correctedY}, correctedHeight={correctedHeight}");

                // ページ幅
                double rendererWidth = image.RenderSize.Width;
                if (double.IsNaN(rendererWidth) || rendererWidth < 1)
                {
                    Console.WriteLine($"警告: Page {index} の幅が不正 ({rendererWidth})");
                    continue;
                }
                double correctedWidth = rendererWidth / dpiX;
                G_ページ幅[index] = correctedWidth;
            }

            // Clearing this lets ページ番号の判定 run again.
            G_ページ切り替え中 = false;
        }

        /// <summary>
        /// Fills the text box with the whole text of the current page from G_pdfDoc; the
        /// rectangle's bounds are not used. With no document loaded, the text is set to null. The
        /// rectangle is removed afterwards.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Canvas canvas = sender as Canvas;

            if (_selectionRect != null)
            {
                TxtSelectionContent.Text = G_pdfDoc?.GetPdfText(G_ページ番号);

                // 矩形は削除
                canvas.Children.Clear();
                _selectionRect = null;
            }
        }

        /// <summary>
        /// Ctrl+wheel zooms around the mouse position within the ScrollViewer; a plain wheel
        /// scrolls by Delta (120 per notch). Both paths mark the event handled, which suppresses
        /// the ScrollViewer's own wheel scrolling.
        /// </summary>
        private void MainScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl + ホイール： ズーム
                double zoomStep = e.Delta > 0 ? ズームステップ : -ズームステップ;
                Point pos = e.GetPosition(MainScrollViewer);

                double 新ズーム倍率 = Math.Max(Math.Min(G_ズーム倍率 + zoomStep, ズーム最大値), ズーム最小値);

                ズーム更新(新ズーム倍率, pos);
                e.Handled = true;
            }
            else
            {
                // 通常ホイール： 上下スクロール
                MainScrollViewer.ScrollToVerticalOffset(MainScrollViewer.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }

        /// <summary>
        /// MousePoint placement with offsets of 20 shows the preview below and to the right of the
        /// cursor. StaysOpen keeps it open on outside clicks, so Thumbnail_MouseLeave is what
        /// closes it.
        /// </summary>
        private void Popupの初期設定()
        {
            ThumbnailPreviewPopup.Placement = PlacementMode.MousePoint;
            ThumbnailPreviewPopup.HorizontalOffset = 20;   // マウスの横にずらして表示
            ThumbnailPreviewPopup.VerticalOffset = 20;
            ThumbnailPreviewPopup.StaysOpen = true;
        }
        /// <summary>
        /// MyFilePage is 1-based. Resetting SelectedIndex to -1 lets the same entry be chosen
        /// again; the SelectionChanged it raises has no selected item and is skipped by the type
        /// test.
        /// </summary>
        private void LvMemo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LvMemoList.SelectedItem is MemoItem memo)
            {
                G_ページ番号 = memo.MyFilePage - 1;
                Jump(G_ページ番号);
            }
            LvMemoList.SelectedIndex = -1;
        }

        /// <summary>
        /// Refreshes the maps and scrolls to stored y * dpiY. If the page has no entry (for
        /// example, its image is not measured), nothing scrolls and G_ページ番号 is not changed here.
        /// </summary>
        private void Jump(int PageIndex)
        {
            ページ位置の再計算();

            if (G_ページ位置Y.TryGetValue(PageIndex, out double y))
            {
                var source = PresentationSource.FromVisual(this);
                Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
                double dpiY = m.M22;

                MainScrollViewer.ScrollToVerticalOffset(y * dpiY);
                G_ページ番号 = PageIndex;
                更新ページ番号表示();
            }
        }

        /// <summary>
        /// Clamps the typed page into 1..G_ページ数: "0" becomes 1, and "999" with 50 pages becomes 50.
        /// Non-numeric input shows a warning.
        /// </summary>
        private void BtnJump_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(TxtJumpPage.Text, out int page))
            {
                page = Math.Max(1, Math.Min(G_ページ数, page));
                int index = page - 1;
                Jump(index);
            }
            else
            {
                MessageBox.Show("ページ番号を正しく入力してください。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Uses the ListBoxItem container's ActualHeight rather than the image's. The zoom comes
        /// from ZoomContainer's ScaleTransform, or 1.0 if it has another transform.
        /// </summary>
        private void ページ高さの再取得()
        {
            var source = PresentationSource.FromVisual(this);
            Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
            double dpiY = m.M22;
            double actualZoom =
                (ZoomContainer.LayoutTransform is ScaleTransform zoomScale)
                ? zoomScale.ScaleY
                : 1.0;

            foreach (var item in LvDocument.Items)
            {
                var container = LvDocument.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

                if (container != null)
                {
                    int index = LvDocument.Items.IndexOf(item);
                    // The height is multiplied by the zoom, as the positions are in ページ位置の再計算,
                    // so both maps use the same units.
                    double height = container.ActualHeight / dpiY * actualZoom;

                    G_ページ高さ[index] = height;
                }
            }
        }

        /// <summary>
        /// The recalculation is only queued at Loaded priority; the centring below runs first, with
        /// the values the maps hold now. y 1000, height 800 and viewport 600 give 1000+400−300 =
        /// 1100 as the offset.
        /// </summary>
        public void RecalculateLayoutAndScroll()
        {
            LvDocument.UpdateLayout();
            MainScrollViewer.UpdateLayout();

            Dispatcher.InvokeAsync(() =>
            {
                ページ位置の再計算();
            }, DispatcherPriority.Loaded);

            if (G_ページ位置Y.TryGetValue(G_ページ番号, out double y) && G_ページ高さ.TryGetValue(G_ページ番号, out double height))
            {
                double centerY = y + height / 2;
                MainScrollViewer.ScrollToVerticalOffset(centerY - MainScrollViewer.ViewportHeight / 2);
            }

            System.Console.WriteLine("RecalculateLayoutAndScroll called");
            System.Console.WriteLine("ページ番号＝" + this.G_ページ番号.ToString());

        }

        /// <summary>
        /// Page_Loaded delegates to Page本_Loaded, which hooks the window procedure so that DPI
        /// changes reach WndProc.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Page本_Loaded(sender, e);
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it, and returns the
        /// first match in that order or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) return t;

                var result = FindVisualChild<T>(child);
                if (result != null) return result;
            }
            return null;
        }
        //== Page本_Loaded
        private void Page本_Loaded(object sender, RoutedEventArgs e)
        {
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }

        /// <summary>
        /// Scales the zoom centre and the scroll offset by the ratio of the new DPI to the last DPI
        /// stored on WindowMain: 1.0 to 1.5 multiplies both by 1.5. The new values are stored for
        /// the next change. The map rebuild is queued at Background priority, so the centring below
        /// uses the current maps.
        /// </summary>
        public void 補正処理()
        {
            var source = PresentationSource.FromVisual(this);
            Matrix m = source?.CompositionTarget.TransformToDevice ?? Matrix.Identity;
            double currentDpiX = m.M11;
            double currentDpiY = m.M22;

            WindowMain parentWindow = Parent as WindowMain;
            double dpiScaleX = currentDpiX / parentWindow.G_前回DpiX;
            double dpiScaleY = currentDpiY / parentWindow.G_前回DpiY;

            //メイングリッドコントロールのスケールを再調整
            ZoomTransform.CenterX *= dpiScaleX;
            ZoomTransform.CenterY *= dpiScaleY;

            //VerticalOffset を再調整
            MainScrollViewer.ScrollToVerticalOffset(MainScrollViewer.VerticalOffset * dpiScaleY);

            parentWindow.G_前回DpiX = currentDpiX;
            parentWindow.G_前回DpiY = currentDpiY;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ページ位置の再計算();
            }));

            if (G_ページ位置Y.TryGetValue(G_ページ番号, out double y) &&
                G_ページ高さ.TryGetValue(G_ページ番号, out double height))
            {
                double centerY = y + height / 2;
                MainScrollViewer.ScrollToVerticalOffset(centerY - MainScrollViewer.ViewportHeight / 2);
            }
            //コレクションが作成されてからスクロール
            LvDocument.UpdateLayout();
            MainScrollViewer.UpdateLayout();
        }

        /// <summary>
        /// On WM_DPICHANGED, 補正処理 is deferred to Render priority. handled stays false, so default
        /// processing continues; the return value is zero.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            const int WM_DPICHANGED = 0x02E0;

            if (msg == WM_DPICHANGED)
            {
                Console.WriteLine("DPI changed!");

                // UI スレッドで処理する
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    補正処理();
                }));

                handled = false;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Shows a document item. It disposes the old document, tries loading the converted path on
        /// the thread pool and falls back to a work copy, renders all pages, resets the zoom to
        /// 100% and jumps to the first page. An empty path returns with no document loaded.
        /// </summary>
        public async Task 文章の表示(MyItem item)
        {
            ZoomContainer.Visibility = Visibility.Visible;
            LvDocument.Visibility = Visibility.Visible;

            TitleTextBlock.Text = item.MyItemTitle;

            if (G_pdfDoc != null)
            {
                // The previous document is disposed before the new path is checked and the field
                // is cleared, so an empty path or a failed load leaves no document to print.
                G_pdfDoc.Dispose();
                G_pdfDoc = null;
            }

            string documentPath = item.MyItemAPath;
            G_ファイルパス = documentPath;

            if (documentPath == "")
            {
                return;
            }

            // The Shift-JIS form of the path is tried first; the catch block falls back to a copy
            // under the work folder.
            string documentPathSJIS = 文字形式の変換.ConvertUtf8ToShiftJis(documentPath);

            PdfDocument pdfDoc;
            try
            {
                pdfDoc = await Task.Run(() => PdfDocument.Load(documentPathSJIS));
                G_pdfDoc = pdfDoc;
                G_読み込みパス = documentPathSJIS;
            }
            catch (Exception ex)
            {
                Console.WriteLine("PDF読み込み失敗（SJIS）: " + ex.Message);
                // Fixed copy name: the old copy is deleted first because File.Copy without
                // overwrite throws when the target exists.
                string documentPathCopy = WORK_AREA_DB + "\\test.pdf";
                if (File.Exists(documentPathCopy))
                    File.Delete(documentPathCopy);
                File.Copy(documentPath, documentPathCopy);

                try
                {
                    pdfDoc = await Task.Run(() => PdfDocument.Load(documentPathCopy));
                    G_pdfDoc = pdfDoc;
                    G_読み込みパス = documentPathCopy;
                }
                catch (Exception ex1)
                {
                    MessageBox.Show("PDFの読み込みに失敗しました。\n" + ex1.Message, AppName,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // This page-count check is reached only on the fallback path.
                if (G_pdfDoc.PageCount == 0)
                {
                    MessageBox.Show("PDFにページが含まれていません。", AppName);
                    return;
                }
            }
            G_ページ番号 = 0;
            G_ページ数 = G_pdfDoc.PageCount;

            try
            {
                await 全ページ読み込みAsync(G_pdfDoc);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ページ読み込み中にエラーが発生しました。\n" + ex.Message);
                return;
            }
            // Not awaited; the position rebuild runs later at Loaded priority.
            ページ情報の再設定();

            // Setting the slider raises ZoomSlider_ValueChanged, which already applies 1.0; the
            // explicit call then returns at the tolerance check unless the factor differs.
            ZoomSlider.Value = 100;
            double newZoom = Math.Max(Math.Min(ZoomSlider.Value / 100.0, ズーム最大値), ズーム最小値);
            ズーム更新(newZoom, new Point(0, 0));

            Jump(0);
        }

        /// <summary>
        /// Refills the bound collection from the memo list read for G_ファイルパス.
        /// </summary>
        private void メモの一覧の表示()
        {
            G_メモ一覧.Clear();
            foreach (MemoItem memo in DB操作.メモ一覧の読み込み(G_ファイルパス))
            {
                G_メモ一覧.Add(memo);
            }
        }

        private void しおりの一覧の表示()
        {
            G_Bookmark一覧.Clear();
            foreach (BookmarkItem bookmark in DB操作.Bookmark一覧の読み込み(G_ファイルパス))
            {
                G_Bookmark一覧.Add(bookmark);
            }
        }

        /// <summary>
        /// Runs on the thread pool. OnLoad decodes the PNG during EndInit, so the stream can be
        /// disposed. Freeze makes the image usable on the UI thread. Any failure returns null.
        /// </summary>
        private BitmapImage ページの取得(int ページ番号, PdfDocument pdfDoc)
        {
            try
            {
                using var image = pdfDoc.Render(ページ番号, IMG_DPI, IMG_DPI, PdfRenderFlags.Transparent);

                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    stream.Seek(0, SeekOrigin.Begin);

                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
            catch
            {
                // Any render or encode failure yields null, which the loading loop skips.
                return null;
            }

        }

        /// <summary>
        /// Renders each PDF page into a 100×140 bitmap at 96 DPI with annotations, on the UI
        /// thread. Each GDI bitmap is disposed right after conversion. The loop uses the PDF page
        /// count, so it does not depend on pages skipped in the main list.
        /// </summary>
        private void GenerateThumbnails()
        {
            ThumbnailItems.Clear();

            for (int i = 0; i < G_pdfDoc.PageCount; i++)
            {
                // サイズは小さめで描画（例：100x140）
                var img = G_pdfDoc.Render(i, 100, 140, 96, 96, PdfRenderFlags.Annotations);
                var source = ConvertToImageSource((Bitmap)img);
                img.Dispose();

                ThumbnailItems.Add(new ThumbnailItem
                {
                    PageIndex = i,
                    表示頁数 = (i + 1).ToString() + "頁",
                    Image = source
                });
            }

            ThumbnailList.ItemsSource = ThumbnailItems;

            // Highlights the thumbnail for the current page.
            foreach (var item in ThumbnailItems)
            {
                item.IsSelected = (item.PageIndex == G_ページ番号);
            }
        }

        /// <summary>
        /// Opens a fixed web address with the shell's default handler.
        /// </summary>
        private void BlogButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://blog.example/author/", UseShellExecute = true });
        }

        /// <summary>
        /// Toggles row 2 (the thumbnail strip) between 0 and 160 pixels.
        /// </summary>
        private void Btnサムネイルの表示_Click(object sender, RoutedEventArgs e)
        {
            if (MainGrid.RowDefinitions[2].Height.Value == 0)
            {
                MainGrid.RowDefinitions[2].Height = new GridLength(160.0);
            }
            else
            {
                MainGrid.RowDefinitions[2].Height = new GridLength(0.0);
            }
        }

        /// <summary>
        /// The container index is read at once; the position is read later at Loaded priority. It
        /// stores the raw Y relative to MainScrollViewer; the next ページ位置の再計算 clears the map and
        /// refills it.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Image img)
            {
                // 親containerを正確に取得（Loaded直後ならまだ取れる）
                ListBoxItem container = FindAncestor<ListBoxItem>(img);

                if (container != null)
                {
                    int index = LvDocument.ItemContainerGenerator.IndexFromContainer(container);

                    // 安定した位置情報を取得するのは Dispatcher.BeginInvoke 内
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                    {
                        Point relativePosition = img.TranslatePoint(new Point(0, 0), MainScrollViewer);
                        G_ページ位置Y[index] = relativePosition.Y;
                    }));
                }
            }
        }

        /// <summary>
        /// Runs on every change, including each keystroke and the assignment in 更新ページ番号表示. It saves
        /// the text for the 1-based current page and reloads the memo list.
        /// </summary>
        private void Memo_TextChanged(object sender, TextChangedEventArgs e)
        {
            DB操作.メモの保存(G_ファイルパス, G_ページ番号 + 1, Memo.Text);
            メモの一覧の表示();

        }

        public Bitmap RenderPageToBitmap(int pageIndex, int dpi)
        {
            // Opens a second PdfDocument from the path that G_pdfDoc was loaded from (the converted
            // path or the work copy) so this can run on a worker thread without sharing G_pdfDoc;
            // the document is disposed when the method returns, but the Bitmap it rendered is
            // returned to the caller.
            using var document = PdfDocument.Load(G_読み込みパス);
            // Page sizes are in points (1/72 inch): a 612×792 page at 300 dpi gives 2550×3300
            // pixels.
            int width = (int)(document.PageSizes[pageIndex].Width * dpi / 72f);
            int height = (int)(document.PageSizes[pageIndex].Height * dpi / 72f);
            var bmp = document.Render(pageIndex, width, height, dpi, dpi, PdfRenderFlags.Annotations);
            return (Bitmap)bmp;
        }

        /// <summary>
        /// Shows the small thumbnail at once, then swaps in a 300-dpi render made on a worker
        /// thread. The GDI bitmap is disposed when the method ends, after conversion. The swap
        /// happens even if the pointer has left by then.
        /// </summary>
        private async void Thumbnail_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Image img && img.DataContext is ThumbnailItem item)
            {
                ThumbnailPreviewImage.Source = item.Image;
                ThumbnailPreviewPopup.IsOpen = true;

                using var highBmp = await Task.Run(() =>
                {
                    return RenderPageToBitmap(item.PageIndex, 300);
                });

                var imgSource = ConvertToImageSource(highBmp);
                ThumbnailPreviewImage.Source = imgSource;
            }
        }

        /// <summary>
        /// Keeps the popup open while the pointer is over the popup itself.
        /// </summary>
        private void Thumbnail_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!ThumbnailPreviewPopup.IsMouseOver)
            {
                ThumbnailPreviewPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// PNG round trip to a frozen BitmapImage. OnLoad reads the whole stream in EndInit, so
        /// disposing it is fine. The Bitmap passed in is not disposed here; callers dispose it.
        /// </summary>
        public ImageSource ConvertToImageSource(Bitmap bitmap)
        {
            using var memory = new MemoryStream();
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            memory.Position = 0;

            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = memory;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            return bitmapImage;
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling: one notch up (Delta 120) moves 120
        /// units left.
        /// </summary>
        private void ThumbnailScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer sv)
            {
                double newOffset = sv.HorizontalOffset - e.Delta;
                sv.ScrollToHorizontalOffset(newOffset);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the original path, not the converted or copied one, with the associated
        /// application.
        /// </summary>
        private void Btn別アプリで開く_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = G_ファイルパス,
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        private void BtnClearSelectionContent_Click(object sender, RoutedEventArgs e)
        {
            TxtSelectionContent.Text = string.Empty;
        }
        /// <summary>
        /// Percent to factor with clamping, so 150 gives 1.5. The zoom is anchored at the
        /// viewport's top-left corner.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double newZoom = Math.Max(Math.Min(ZoomSlider.Value / 100.0, ズーム最大値), ズーム最小値);
            ズーム更新(newZoom, new Point(0, 0));
        }

        /// <summary>
        /// Only the queue name from the WPF dialog is carried over to the System.Drawing print
        /// document; both ends of the range are set to the 1-based current page.
        /// </summary>
        private void Btn現在頁の印刷_Click(object sender, RoutedEventArgs e)
        {
            if (G_pdfDoc == null)
                return;

            using (var pd = G_pdfDoc.CreatePrintDocument(PdfPrintMode.CutMargin))
            {
                System.Windows.Controls.PrintDialog pdlg = new System.Windows.Controls.PrintDialog();
                if (pdlg.ShowDialog() == true)
                {
                    pd.PrinterSettings.PrinterName = pdlg.PrintQueue.FullName;
                    pd.PrinterSettings.FromPage = G_ページ番号 + 1;         // 現在の頁を印刷
                    pd.PrinterSettings.ToPage = G_ページ番号 + 1;

                    pd.Print();
                }
            }

        }
        /// <summary>
        /// Renders the current page again at IMG_DPI and writes it to copy.png in the work folder,
        /// replacing any earlier file, then prints that file.
        /// </summary>
        private void Btn現在頁の画像印刷_Click(object sender, RoutedEventArgs e)
        {
            var image = ページの取得(G_ページ番号, G_pdfDoc);

            string filePath = WORK_AREA_DB + "\\copy.png";

            var encoder = new PngBitmapEncoder();
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);
            }

            プリンターで印刷(filePath);
        }

        /// <summary>
        /// DrawImage stretches the bitmap to the margin rectangle. HasMorePages is never set, so
        /// exactly one page is printed.
        /// </summary>
        private void プリンターで印刷(string filePath)
        {
            using Bitmap imageToPrint = new Bitmap(filePath);

            using PrintDocument printDoc = new PrintDocument();
            printDoc.PrintPage += (sender, e) =>
            {
                e.Graphics.DrawImage(imageToPrint, e.MarginBounds);
            };

            // プリンターの設定を選択するダイアログ
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                printDoc.DocumentName = "画像印刷";
                printDoc.PrinterSettings.PrinterName = printDialog.PrintQueue.FullName;
                printDoc.PrinterSettings.FromPage = G_ページ番号 + 1;
                printDoc.PrinterSettings.ToPage = G_ページ番号 + 1;

                printDoc.Print();
            }
        }

        /// <summary>
        /// Prints pages 1..G_ページ数 on the printer chosen in the WPF dialog.
        /// </summary>
        private void Btn全頁の印刷_Click(object sender, RoutedEventArgs e)
        {
            if (G_pdfDoc == null)
                return;

            using (var pd = G_pdfDoc.CreatePrintDocument(PdfPrintMode.CutMargin))
            {
                System.Windows.Controls.PrintDialog pdlg = new System.Windows.Controls.PrintDialog();
                if (pdlg.ShowDialog() == true)
                {
                    pd.PrinterSettings.PrinterName = pdlg.PrintQueue.FullName;
                    pd.PrinterSettings.FromPage = 1;
                    pd.PrinterSettings.ToPage = G_ページ数;

                    pd.Print();
                }
            }
        }

        /// <summary>
        /// Refills the bound bookmark collection from the DB for G_ファイルパス.
        /// </summary>
        private void しおりの更新()
        {
            G_Bookmark一覧.Clear();
            List<BookmarkItem> しおり = DB操作.Bookmark一覧の読み込み(G_ファイルパス);
            foreach (BookmarkItem item in しおり)
            {
                G_Bookmark一覧.Add(item);
            }
        }

        /// <summary>
        /// Saves a label such as "5頁" for the 1-based current page, reloads the list and switches
        /// to the second tab.
        /// </summary>
        private void Btnしおりの追加_Click(object sender, RoutedEventArgs e)
        {
            DB操作.Bookmarkの保存(G_ファイルパス, G_ページ番号 + 1, (G_ページ番号 + 1).ToString() + "頁");
            しおりの更新();
            MemoTabControl.SelectedIndex = 1;
        }
        private void MemoBookmarkTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same pattern as the memo list: the 1-based page becomes an index, and the selection is
        /// reset so the entry can be chosen again.
        /// </summary>
        private void LvBookmark_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LvBookmarkList.SelectedItem is BookmarkItem bookmark)
            {
                G_ページ番号 = bookmark.MyFilePage - 1;
                Jump(G_ページ番号);
            }
            LvBookmarkList.SelectedIndex = -1;
        }

        /// <summary>
        /// Deletion saves an empty label through the same call that adds a bookmark, after an
        /// OK/Cancel confirmation.
        /// </summary>
        private void Btnしおりの削除_Click(object sender, RoutedEventArgs e)
        {
            MemoTabControl.SelectedIndex = 1;
            if (MessageBox.Show("本当に、この頁のしおりを削除してもよいですか？", "PDF_FIlER", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                DB操作.Bookmarkの保存(G_ファイルパス, G_ページ番号 + 1, "");
                しおりの更新();
            }
        }

        /// <summary>
        /// 印刷範囲の指定を行います。
        /// </summary>
        private void Btn範囲指定頁の印刷_Click(object sender, RoutedEventArgs e)
        {
            if (G_pdfDoc == null) return;

            using (var pd = G_pdfDoc.CreatePrintDocument(PdfPrintMode.CutMargin))
            {
                // The Printer dialog gets its defaults through Tag and returns the result in Tag;
                // a Tag that is not a Printer項目 returns silently. A failed parse or a range check
                // throw into the catch, which shows a warning. For example, "3"/"7" with 10 pages
                // prints 3–7, while "abc" warns.
                Printer printer = new Printer();
                printer.Tag = new Printer項目()
                {
                    タイトル = Path.GetFileName(G_ファイルパス),
                    開始頁 = "1",
                    終了頁 = G_ページ数.ToString()
                };
                printer.ShowDialog();
                Printer項目 v;
                try
                {
                    v = printer.Tag as Printer項目;
                    if (v == null)
                        return;

                    int 開始頁 = int.Parse(v.開始頁);
                    int 終了頁 = int.Parse(v.終了頁);
                    if (開始頁 < 0)
                        throw new Exception();
                    if (終了頁 > G_ページ数)
                        throw new Exception();

                    System.Windows.Controls.PrintDialog pdlg = new System.Windows.Controls.PrintDialog();
                    if (pdlg.ShowDialog() == true)
                    {
                        pd.PrinterSettings.PrinterName = pdlg.PrintQueue.FullName;
                        pd.PrinterSettings.FromPage = 開始頁;
                        pd.PrinterSettings.ToPage = 終了頁;
                        pd.Print();
                    }
                }
                catch
                {
                    MessageBox.Show("正しく設定してください", "PDF_FILER", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        #endregion ★★★表示系★★★

        #endregion イベントメソッド
    }
}
