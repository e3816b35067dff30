/*
 * Carries the print title and page range as raw, unchecked text.
 */
namespace PDF_Filer.Models
{
    /// <summary>
    /// 印刷に使う３項目を記録するクラス
    /// </summary>
    public class Printer項目
    {
        public string タイトル { get; set; }
        public string 開始頁 { get; set; }
        public string 終了頁 { get; set; }
    }
}
